using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.ViewModels;

namespace TalneNex.Views.Actions {
    public class ExportModulesView : UserControl
    {
        /// <summary>
        /// Loads the paired XAML, which builds the list and the back and export buttons.
        /// </summary>
        public ExportModulesView() => InitializeComponent(true);

        /// <summary>
        /// Passing false skips loading the XAML, leaving the control with no content.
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
