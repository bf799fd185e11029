/*
 * Code-behind whose constructor only builds this view's controls from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TalneNex.Core.Controls;

namespace TalneNex.GenericSPI.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
    }
}
