/*
 * Code-behind for the new SPI module view; it loads the view's XAML.
 */
using Avalonia.Controls;

namespace TalneNex.Views.NewModuleConfiguration;

public partial class NewSpiModuleConfigurationView : UserControl
{
    public NewSpiModuleConfigurationView() => InitializeComponent();
}
