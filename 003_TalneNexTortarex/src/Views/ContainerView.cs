using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Tortarex.Views
{
    /// <summary>
    /// Its XAML binds Content to the view model and resolves views through ViewLocator.
    /// </summary>
    public class ContainerView : UserControl
    {
        public ContainerView()
        {
            InitializeComponent(true);
        }

        /// <summary>
        /// Passing false skips loading the paired XAML, leaving bindings and templates unset.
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
