/*
 * Edits an existing I2C module's bus and address. Both start from the module's current options and
 * are turned back into new options when the base class saves.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Core;
using TalneNex.Core.Devices;
using TalneNex.Core.Services;
using TalneNex.Services;

namespace TalneNex.ViewModels.ModuleConfiguration;

public partial class I2cModuleConfigurationViewModel : ModuleConfigurationViewModel
{
    public I2cModuleConfigurationViewModel(Module module, ModulesContainer modulesContainer, IModuleTools moduleTools, IAvailableDevices availableDevices) : base(module, modulesContainer, moduleTools, availableDevices)
	{
        var options = (I2cDeviceOptions)module.DeviceOptions;
        _i2cBus = options.I2cBus;
		_i2cAddress = options.I2cAddress;
    }
    
	/// <summary>
	/// Changing the bus refreshes both the validity and the list of modules registered at the
	/// chosen address.
	/// </summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(IsValid)), NotifyPropertyChangedFor(nameof(AddressModules))]
	private I2cBus _i2cBus;
	
	public ImmutableArray<I2cBus> BusList => AvailableDevices.I2c;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(IsValid)), NotifyPropertyChangedFor(nameof(AddressModules))]
	private uint _i2cAddress;

    /// <summary>
    /// Looks up the modules registered at this address on the selected bus; an unused address
    /// yields an empty list rather than null.
    /// </summary>
    public IReadOnlyList<Module> AddressModules => I2cBus.UsedAddresses.TryGetValue(I2cAddress, out var modules) ? modules : ImmutableList<Module>.Empty;

    /// <summary>
    /// Accepts the 7-bit I2C range 0–127; for example, 128 makes the configuration invalid.
    /// </summary>
    public bool IsValid => I2cAddress <= 127;
	
	protected override DeviceOptions GetDeviceOptions() => new I2cDeviceOptions(I2cBus, I2cAddress);
}
