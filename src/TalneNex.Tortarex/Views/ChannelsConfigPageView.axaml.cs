/*
 * Avalonia user control whose constructor only builds its markup layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Tortarex.Views;

public partial class ChannelsConfigPageView : UserControl
{
    public ChannelsConfigPageView()
    {
        // Skipping this leaves the control empty.
        this.InitializeComponent();
    }
}
