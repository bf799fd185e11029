/*
 * Avalonia user control whose layout comes entirely from its paired markup file.
 */
using Avalonia.Controls;

namespace TalneNex.Views.ModuleConfiguration;

public partial class I2cModuleConfigurationView : UserControl
{
    public I2cModuleConfigurationView()
    {
        // Loads the markup-defined controls, so it must run before they are used.
        InitializeComponent();
    }
}
