using Avalonia.Controls;

namespace TalneNex.Tortarex.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Layout and bindings come from MainView.axaml; the data context must be a MainVM.
    /// </summary>
    public MainView()
    {
        InitializeComponent();
    }
}
