/*
 * Code-behind that only loads the view's markup.
 */
using Avalonia.Controls;

namespace TalneNex.Dialogs
{
	public partial class SelectDialogView : UserControl
	{
		public SelectDialogView()
		{
			InitializeComponent();
		}
	}
}
