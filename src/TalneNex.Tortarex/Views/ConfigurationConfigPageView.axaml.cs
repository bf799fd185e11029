/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace TalneNex.Tortarex.Views;

public partial class ConfigurationConfigPageView : UserControl
{
    public ConfigurationConfigPageView()
    {
        InitializeComponent();
    }
}
