/*
 * Avalonia user control whose constructor only loads its XAML-defined content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Views.Actions;

public partial class ImportModulesView : UserControl
{
    public ImportModulesView()
    {
        // Skipping this call leaves the control without its markup's child controls.
        InitializeComponent();
    }
}
