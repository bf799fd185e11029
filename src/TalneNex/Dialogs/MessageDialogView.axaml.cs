/*
 * Code-behind for the message dialog view; it loads the view's XAML.
 */
using Avalonia.Controls;

namespace TalneNex.Dialogs;

public partial class MessageDialogView : UserControl
{
    public MessageDialogView() => InitializeComponent();
}
