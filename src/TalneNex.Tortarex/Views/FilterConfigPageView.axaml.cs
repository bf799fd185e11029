/*
 * Avalonia user control whose content comes from its paired markup.
 */
namespace TalneNex.Tortarex.Views;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;

public partial class FilterConfigPageView : UserControl
{
    public FilterConfigPageView()
    {
        // Builds the markup's controls; without this call the view stays empty.
        this.InitializeComponent();
    }
}
