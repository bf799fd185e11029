using Avalonia.Controls;
using Avalonia.Markup.Xaml;
namespace TalneNex.Tortarex.Views;

/// <summary>
/// Code-behind for ConfigView.axaml; the markup binds to a ConfigViewModel set as DataContext.
/// </summary>
public class ConfigView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigView"/> class.
    /// </summary>
    public ConfigView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the XAML, leaving the control without its markup content.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}
