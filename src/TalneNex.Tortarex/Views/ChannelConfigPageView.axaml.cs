/*
 * Avalonia user control whose content is defined entirely in its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Tortarex.Views
{
    public partial class ChannelConfigPageView : UserControl
    {
        public ChannelConfigPageView()
        {
            // Builds the control's child elements from that markup.
            this.InitializeComponent();
        }
    }
}
