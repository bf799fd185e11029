/*
 * Avalonia user control whose constructor loads the layout defined in its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;

namespace TalneNex.Views.Actions;

public partial class TcpServerConfigurationView : UserControl
{
	public TcpServerConfigurationView() => InitializeComponent();
}
