/*
 * Avalonia user control with no logic; its content comes from the paired XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Tortarex.Views
{
    public partial class ContainerView : UserControl
    {
        public ContainerView()
        {
            InitializeComponent(true);
        }
    }
}
