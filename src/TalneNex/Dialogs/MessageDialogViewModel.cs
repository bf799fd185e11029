using TalneNex.Core;

namespace TalneNex.Dialogs;

/// <summary>
/// A message shown in the overlay until it is closed.
/// </summary>
public class MessageDialogViewModel(string text) : DialogViewModelBase
{
    public string Text { get; } = text;
}
