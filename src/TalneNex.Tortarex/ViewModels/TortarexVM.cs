/*
 * Holds the view model that the UI displays and switches it between the main and configuration
 * view models when a MainViewChangeMessage arrives. It also builds a TortarexModuleData snapshot
 * from the shared device state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using TalneNex.Tortarex.Models;
using TalneNex.Core;

using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace TalneNex.Tortarex.ViewModels;

public partial class TortarexVM : ViewModelBase, IRecipient<MainViewChangeMessage>
{
	private readonly MainVM _mainVM;
	private readonly ConfigVM _configVM;
	private readonly DeviceState _deviceState;

	/// <summary>
	/// Редактируемое поле: UI отображает этот элемент
	/// </summary>
	/// <remarks>
	/// Название поля подставляется в сгенерированное св-во.
	/// Начинается c "_", а св-во будет Content с большой буквы
	/// </remarks>
	[ObservableProperty]
	[NotNull]
	private ViewModelBase? _content;

	public TortarexVM(MainVM mainVM, ConfigVM configVM, IMessenger messenger, DeviceState deviceState)
	{
		_mainVM = mainVM;
		_configVM = configVM;
		_deviceState = deviceState;
		// Starts on the main view so Content is non-null before any message arrives, which the
		// NotNull annotation relies on.
		_content = _mainVM;

		messenger.Register(this);
	}

	public void Receive(MainViewChangeMessage message)
	{
		// Any enum value other than Main or Config keeps the current content.
		Content = message.Value switch
		{
			MainViewChangeMessage.Views.Main	=> _mainVM,
			MainViewChangeMessage.Views.Config	=> _configVM,
			_									=> Content
		};
	}

	/// <summary>
	/// Each collection becomes a new array, so later additions or removals in the device state do
	/// not appear in the returned data.
	/// </summary>
	public TortarexModuleData GetData()
		=> new ()
		{
			General			= _deviceState.General,
			Channels		= _deviceState.Channels.ToArray(),
			Configurations	= _deviceState.Configurations.ToArray(),
			Filters			= _deviceState.Filters.ToArray(),
			Offsets			= _deviceState.Offsets.ToArray(),
			Gains			= _deviceState.Gains
		};
}
