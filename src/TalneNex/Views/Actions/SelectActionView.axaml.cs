/*
 * Avalonia user control whose constructor loads its content from its markup.
 */
using Avalonia.Controls;

namespace TalneNex.Views.Actions
{
    public partial class SelectActionView : UserControl
    {
        public SelectActionView() => InitializeComponent(true);
    }
}
