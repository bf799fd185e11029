/*
 * Code-behind for the module editing view, whose layout is defined in its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using TalneNex.Core;
using TalneNex.ViewModels;

namespace TalneNex.Views;

/// <summary>
/// Представление страницы редактирования модулей.
/// </summary>
public partial class ModulesEditView : UserControl
{
    public ModulesEditView()
    {
        // Builds the controls declared in the markup; without this call the view shows nothing.
        InitializeComponent();
    }
}
