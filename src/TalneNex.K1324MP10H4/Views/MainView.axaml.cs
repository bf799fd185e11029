/*
 * Code-behind for an Avalonia user control, whose constructor builds the control from its paired
 * markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace TalneNex.K1324MP10H4.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        // Loads the markup, so controls it declares exist only after this call.
        InitializeComponent();
    }

    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        
    }

    private void CheckBox_Click_1(object sender, RoutedEventArgs e)
    {
        
    }
}
