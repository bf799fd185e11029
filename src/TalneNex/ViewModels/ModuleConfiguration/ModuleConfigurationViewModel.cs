/*
 * Common base for screens that edit an existing module's device options. Subclasses only supply
 * GetDeviceOptions. Save applies the result to the container and returns to the module editing
 * view, while Back returns without applying anything.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;
using TalneNex.Services;

namespace TalneNex.ViewModels.ModuleConfiguration;

public abstract partial class ModuleConfigurationViewModel : ViewModelBase
{
	private readonly IModuleTools _moduleTools;
	private readonly ModulesContainer _modulesContainer;

	protected ModuleConfigurationViewModel(Module module, ModulesContainer modulesContainer, IModuleTools moduleTools, IAvailableDevices availableDevices)
	{
		Module = module;
		_modulesContainer = modulesContainer;
		_moduleTools = moduleTools;
		AvailableDevices = availableDevices;
	}

    public Module Module { get; }
	
	public IAvailableDevices AvailableDevices { get; }

	[RelayCommand]
	private void Save()
	{
		try
		{
			var options = GetDeviceOptions();
			// If building or applying the options throws, the catch logs the error and the view
			// stays open so the user can correct the input.
			_modulesContainer.ChangeModuleDeviceOptions(Module, options);
			
			WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ModulesEdit);
		}
		catch (Exception e)
		{
			_moduleTools.LogErrorAndShowMessage(e, $"Ошибка конфигурации модуля\n{e.ToShortString()}");
		}
	}
	
	[RelayCommand]
	private void Back() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ModulesEdit);
	
	/// <summary>
	/// Called on each Save; implementations build a fresh options object from their current
	/// property values.
	/// </summary>
	protected abstract DeviceOptions GetDeviceOptions();
}
