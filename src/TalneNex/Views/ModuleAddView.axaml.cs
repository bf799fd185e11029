/*
 * Avalonia user control whose content is defined in paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Views
{
    public partial class ModuleAddView : UserControl
    {
        /// <summary>
        /// Loads the XAML-defined content when the control is constructed.
        /// </summary>
        public ModuleAddView() => InitializeComponent(true);
    }
}
