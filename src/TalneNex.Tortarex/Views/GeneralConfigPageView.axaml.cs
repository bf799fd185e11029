/*
 * Avalonia user control that only loads its markup-defined layout when it is constructed.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using TalneNex.Tortarex.ViewModels;

namespace TalneNex.Tortarex.Views;

public partial class GeneralConfigPageView : UserControl
{
    public GeneralConfigPageView()
    {
        // Builds the control tree from the paired markup; without this call the view has no
        // content.
        InitializeComponent();
    }
}
