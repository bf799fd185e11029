/*
 * Avalonia user control whose constructor builds its content from paired markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Views.ModuleConfiguration;

public partial class ParallelModuleConfigurationView : UserControl
{
    public ParallelModuleConfigurationView()
    {
        // Loads the markup-defined controls; skipping this leaves the view empty.
        InitializeComponent();
    }
}
