/*
 * Avalonia user control whose constructor loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace TalneNex.Views;

public partial class ModulesView : UserControl
{
    /// <summary>
    /// InitializeComponent builds the control tree from the paired XAML.
    /// </summary>
    public ModulesView() => InitializeComponent();
}
