/*
 * Code-behind for the offsets configuration page; the constructor only loads its markup.
 */
using Avalonia.Controls;

namespace TalneNex.Tortarex.Views;

public partial class OffsetsConfigPageView : UserControl
{
	public OffsetsConfigPageView()
	{
		InitializeComponent();
	}
}
