/*
 * Message naming which of two views to show; TortarexVM swaps its displayed content when it
 * receives one.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TalneNex.Tortarex.ViewModels;

public sealed class MainViewChangeMessage(MainViewChangeMessage.Views value) : ValueChangedMessage<MainViewChangeMessage.Views>(value)
{
	/// <summary>
	/// Shared ready-made instances, one for each view.
	/// </summary>
	public static readonly MainViewChangeMessage Main = new(Views.Main);
	public static readonly MainViewChangeMessage Config = new(Views.Config);

	public enum Views
	{
		Main,
		Config
	}
}
