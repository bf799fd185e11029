/*
 * Code-behind for an Avalonia user control whose constructor only loads the layout declared in its
 * paired markup file.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia;
using Avalonia.Layout;
using NumberBox = TalneNex.Core.Controls.NumberBox;
using TalneNex.Core.Controls;
using Avalonia.Styling;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Svg.Skia;

namespace TalneNex.PL1U.Views;

public partial class BlockUiMainView : UserControl
{
    public BlockUiMainView()
    {
        // Builds the controls from the paired markup, so anything added to this constructor that
        // uses them must come after this call.
        InitializeComponent();
    }
}
