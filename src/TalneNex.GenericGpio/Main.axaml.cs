/*
 * Code-behind whose constructor only builds the view from its XAML.
 */
using Avalonia.Controls;

namespace TalneNex.GenericGpio;

public partial class Main : UserControl
{
    public Main()
    {
        InitializeComponent();
    }
}
