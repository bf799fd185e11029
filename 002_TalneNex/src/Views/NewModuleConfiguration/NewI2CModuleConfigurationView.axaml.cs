using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Views.NewModuleConfiguration;

/// <summary>
/// Layout and bindings live in the paired XAML; the view model supplies buses and address.
/// </summary>
public class NewI2cModuleConfigurationView : UserControl
{
    public NewI2cModuleConfigurationView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading XAML, leaving the control without its declared content.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
    }
}
