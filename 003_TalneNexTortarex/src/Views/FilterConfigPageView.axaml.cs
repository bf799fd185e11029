namespace TalneNex.Tortarex.Views;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;

/// <summary>
/// Code-behind for the filter settings page; layout lives in the paired XAML.
/// </summary>
public class FilterConfigPageView : UserControl
{
    public FilterConfigPageView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading XAML, leaving the control without content.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
