using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Tortarex.Views
{
    partial class MainView
    {
        /// <summary>
        /// Passing false skips loading the markup, leaving the control without its content.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
