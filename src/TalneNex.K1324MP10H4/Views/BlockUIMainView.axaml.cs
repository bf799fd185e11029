/*
 * Avalonia user control whose constructor loads its XAML-defined layout via InitializeComponent.
 */
using Avalonia.Controls;


namespace TalneNex.K1324MP10H4.Views;

public partial class BlockUIMainView : UserControl
{
    public BlockUIMainView()
    {
        InitializeComponent();
    }
}
