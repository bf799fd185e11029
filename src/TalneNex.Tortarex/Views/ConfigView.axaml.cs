using Avalonia.Controls;
using Avalonia.Markup.Xaml;
namespace TalneNex.Tortarex.Views;

/// <summary>
/// Code-behind for ConfigView.axaml; the markup binds to a ConfigVM set as DataContext.
/// </summary>
public partial class ConfigView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigView"/> class.
    /// </summary>
    public ConfigView()
    {
        InitializeComponent();
    }
}
