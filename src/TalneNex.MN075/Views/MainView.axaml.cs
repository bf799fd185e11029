/*
 * Avalonia user control whose constructor only builds the layout declared in its paired XAML
 * markup.
 */
using Avalonia.Controls;
using TalneNex.Core.Controls;
using TalneNex.Core.Utils;
using TalneNex.MN075.Device;
using TalneNex.MN075.ViewModels;

namespace TalneNex.MN075.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        this.InitializeComponent();
    }
}
