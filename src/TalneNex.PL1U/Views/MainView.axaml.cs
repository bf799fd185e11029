/*
 * Avalonia user control code-behind whose constructor only loads the control's XAML layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using TalneNex.Core;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.ViewModels;
using TalneNex.Core.Controls;
namespace TalneNex.PL1U.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        // Must run first so that controls declared in the XAML exist before any code uses them.
        InitializeComponent();

    }
}
