using Avalonia.Controls;

namespace TalneNex.Views.Actions
{
    public class SelectActionView : UserControl
    {
        /// <summary>
        /// Loads the paired SelectActionView.axaml markup; controls exist only after this.
        /// </summary>
        public SelectActionView() => InitializeComponent(true);
        /// <summary>
        /// Passing false skips loading markup, leaving the control empty.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
