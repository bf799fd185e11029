/*
 * Avalonia user control whose constructor loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace TalneNex.Views.NewModuleConfiguration;

public partial class NewParallelModuleConfigurationView : UserControl
{
    /// <summary>
    /// Without InitializeComponent, the markup's child controls are never created.
    /// </summary>
    public NewParallelModuleConfigurationView() => InitializeComponent();
}
