/*
 * Avalonia user control whose constructor only loads the layout from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using TalneNex.Tortarex.ViewModels;

namespace TalneNex.Tortarex.Views
{
    public partial class FiltersConfigPageView : UserControl
    {
        public FiltersConfigPageView()
        {
            InitializeComponent();
        }
    }
}
