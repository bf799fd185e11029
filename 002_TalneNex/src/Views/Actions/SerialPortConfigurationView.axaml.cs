using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.Views.Actions;

public partial class SerialPortConfigurationView : UserControl
{
    public SerialPortConfigurationView()
    {
        // Loads the paired XAML; without it the view shows nothing.
        InitializeComponent();
    }
}
