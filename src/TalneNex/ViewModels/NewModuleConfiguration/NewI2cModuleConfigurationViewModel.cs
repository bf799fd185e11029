/*
 * Form for adding a module on an I2C bus. The user picks a bus and an address, sees which modules
 * already use that pair, and creates the module, which is then recorded as a user of that address.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Core;
using TalneNex.Core.Devices;
using TalneNex.Core.Services;
using TalneNex.Services;

namespace TalneNex.ViewModels.NewModuleConfiguration;

public partial class NewI2cModuleConfigurationViewModel : NewModuleConfigurationViewModel
{
    public NewI2cModuleConfigurationViewModel(ModuleInfo moduleInfo, ModulesContainer modulesContainer, IModuleTools moduleTools, IAvailableDevices availableDevices) : base(moduleInfo, modulesContainer, moduleTools, availableDevices)
    {
        // The board's first I2C bus is preselected; First throws when the board has none.
        _selectedI2cBus = I2cBuses.First();
    }

    public ImmutableArray<I2cBus> I2cBuses => AvailableDevices.I2c;

    public string Title => ModuleInfo.Title;

    /// <summary>
    /// A change of either bus or address refreshes AddressUsedByModules.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(AddressUsedByModules))]
    private I2cBus _selectedI2cBus;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsFormValid)), NotifyPropertyChangedFor(nameof(AddressUsedByModules))]
    private uint _i2cAddress;

    /// <summary>
    /// Seven-bit addressing: 0..127.
    /// </summary>
    public bool IsFormValid => I2cAddress <= 127;

    /// <summary>
    /// The modules already at the chosen bus and address; null when there are none.
    /// </summary>
    public IReadOnlyList<Module>? AddressUsedByModules =>
        SelectedI2cBus.UsedAddresses.TryGetValue(I2cAddress, out var modules) && modules.Count > 0 ? modules : null;

    protected override Module CreateModule()
    {
        // Registering the new module's options as used makes later forms list it under
        // AddressUsedByModules.
        var module = ModulesContainer.CreateModule(ModuleInfo, new I2cDeviceOptions(SelectedI2cBus, I2cAddress));
        ModulesContainer.AddModuleDeviceOptionsToUsed(module);
        return module;
    }
}
