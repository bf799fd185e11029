/*
 * Dialog model showing a fixed list of strings; the select command records the chosen string and
 * closes the dialog with a true result.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using TalneNex.Core;

namespace TalneNex.Dialogs
{
	public partial class SelectDialogViewModel : DialogViewModelBase
	{
		private string _selectedItem = null;

		public SelectDialogViewModel(IReadOnlyList<string> itemsSource)
		{
			ItemsSource = itemsSource;
		}

		public IReadOnlyList<string> ItemsSource { get; }

		public string SelectedItem => _selectedItem;

		[RelayCommand]
		private void Select(string element)
		{
			// Stored before Close(true) so SelectedItem already holds the choice when closing
			// begins.
			_selectedItem = element;
			Close(true);
		}
	}
}
