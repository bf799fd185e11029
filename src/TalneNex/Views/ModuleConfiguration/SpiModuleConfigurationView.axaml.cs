/*
 * Avalonia user control code-behind that only loads its markup layout.
 */
using Avalonia.Controls;

namespace TalneNex.Views.ModuleConfiguration;

public partial class SpiModuleConfigurationView : UserControl
{
    /// <summary>
    /// InitializeComponent must run here, or the markup's controls never appear.
    /// </summary>
    public SpiModuleConfigurationView() => InitializeComponent();
}
