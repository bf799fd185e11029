/*
 * Code-behind for an Avalonia user control whose only behavior is building its markup-declared
 * content when the control is constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using System.Text.Json;
using Avalonia.Threading;
using System.Runtime.CompilerServices;
using Avalonia.Data;

namespace TalneNex.SYNTV1.Views;

public partial class MainView : UserControl
{

    public MainView()
    {
        // Builds the child controls from the matching XAML markup, so no markup element exists
        // until this call returns.
        InitializeComponent();
    }


}
