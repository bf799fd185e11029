using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Views
{
    /// <summary>
    /// Content comes from the XAML loaded for this class by AvaloniaXamlLoader.
    /// </summary>
    public class ModuleAddView : UserControl
    {
        public ModuleAddView() => InitializeComponent(true);

        /// <summary>
        /// Passing false skips loading, leaving the control without content.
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
