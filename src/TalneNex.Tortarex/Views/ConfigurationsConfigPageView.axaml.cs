/*
 * Avalonia user control whose constructor only loads its XAML-defined content.
 */
using Avalonia.Controls;

namespace TalneNex.Tortarex.Views;

public partial class ConfigurationsConfigPageView : UserControl
{
    public ConfigurationsConfigPageView()
    {
        InitializeComponent();
    }
}
