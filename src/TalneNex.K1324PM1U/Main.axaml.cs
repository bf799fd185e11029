using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.Device.Gpio;

namespace TalneNex.K1324PM1U
{
    public partial class Main : UserControl
    {
        public Main()
        {
            // Must run before any named control or binding in the markup is used.
            InitializeComponent();
        }
        /// <summary>
        /// Loads Main.axaml at runtime, so the x:Class there must stay TalneNex.K1324PM1U.Main.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }

}
