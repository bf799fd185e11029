/*
 * Edits an existing SPI module's bus and LE pin. Both start from the module's current options and
 * are rebuilt into new options on save.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Core;
using TalneNex.Core.Devices;
using TalneNex.Core.Services;
using TalneNex.Services;

namespace TalneNex.ViewModels.ModuleConfiguration;

public partial class SpiModuleConfigurationViewModel : ModuleConfigurationViewModel
{
    public SpiModuleConfigurationViewModel(Module module, ModulesContainer modulesContainer, IModuleTools moduleTools, IAvailableDevices availableDevices) : base(module, modulesContainer, moduleTools, availableDevices)
    {
        var options = (SpiDeviceOptions)module.DeviceOptions;
        _spiBus = options.SpiBus;
        _spiLePin = options.LePin;
    }
    
    private SpiBus _spiBus;
	
    public ImmutableArray<SpiBus> BusList => AvailableDevices.Spi;
    
    /// <summary>
    /// Depends on the chosen bus, so the SpiBus setter raises a change notification for it.
    /// </summary>
    public IReadOnlyList<SpiBusLe> BusLeList => SpiBus.Le;

    public SpiBus SpiBus
    {
        get => _spiBus;
        set
        {
            // Returning early keeps the current LE pin when the same bus is chosen again.
            if (_spiBus == value) return;
            _spiBus = value;
            OnPropertyChanged(nameof(SpiBus));
            OnPropertyChanged(nameof(BusLeList));
            // The previous LE pin belongs to the old bus's list, so the new bus's first LE is
            // taken instead; First throws if that bus has no LE entries.
            SpiLePin = value.Le.First();
        }
    }
    
    [ObservableProperty]
    private SpiBusLe _spiLePin;
    
    protected override DeviceOptions GetDeviceOptions() => new SpiDeviceOptions(SpiBus, SpiLePin);
}
