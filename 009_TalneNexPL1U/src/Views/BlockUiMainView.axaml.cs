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

public class BlockUiMainView : UserControl
{
    public BlockUiMainView()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Passing false skips loading the XAML, leaving the view empty, since the signal chain, write
    /// controls and numpad are declared there.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
