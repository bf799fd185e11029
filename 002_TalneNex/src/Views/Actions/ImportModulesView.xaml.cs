using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Views.Actions;

/// <summary>
/// Code-behind for the module import screen; its layout and bindings live in the paired XAML.
/// </summary>
public class ImportModulesView : UserControl
{
    public ImportModulesView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the XAML, so the control stays empty.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
