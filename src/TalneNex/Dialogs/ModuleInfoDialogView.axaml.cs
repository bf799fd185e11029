/*
 * Avalonia user control whose content and layout come entirely from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using TalneNex.Core.Controls;
using TalneNex.Core.Utils;

namespace TalneNex.Dialogs;

public partial class ModuleInfoDialogView : UserControl
{
    public ModuleInfoDialogView()
    {
        // Loads the XAML, so named child controls exist only after this call.
        InitializeComponent();
    }
}
