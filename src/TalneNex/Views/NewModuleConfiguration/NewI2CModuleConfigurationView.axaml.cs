/*
 * An Avalonia user control whose constructor builds its markup-defined content through
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Views.NewModuleConfiguration;

public partial class NewI2cModuleConfigurationView : UserControl
{
    public NewI2cModuleConfigurationView()
    {
        InitializeComponent();
    }
}
