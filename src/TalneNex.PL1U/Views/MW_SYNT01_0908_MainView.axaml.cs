/*
 * Avalonia user control whose constructor loads its paired XAML layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TalneNex.PL1U.Views;

public partial class MW_SYNT01_0908_MainView : UserControl
{
	public MW_SYNT01_0908_MainView()
	{
		// Builds the XAML-defined control tree; named elements exist only afterward.
		InitializeComponent();
	}
}
