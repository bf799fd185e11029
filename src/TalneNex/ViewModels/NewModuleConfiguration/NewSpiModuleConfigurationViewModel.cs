/*
 * Chooses the bus and LE pin for a new SPI module, defaulting to the first bus and its first LE
 * pin. It then registers the created module on the chosen LE pin.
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

public partial class NewSpiModuleConfigurationViewModel : NewModuleConfigurationViewModel
{
    public NewSpiModuleConfigurationViewModel(ModuleInfo moduleInfo, ModulesContainer modulesContainer, IModuleTools moduleTools, IAvailableDevices availableDevices) : base(moduleInfo, modulesContainer, moduleTools, availableDevices)
    {
        // First throws if no SPI bus is available or if the first bus has no LE pins.
        _spiBus = BusList.First();
        _spiLePin = BusLeList.First();
    }
    
    public ImmutableArray<SpiBus> BusList => AvailableDevices.Spi;
    
    public IReadOnlyList<SpiBusLe> BusLeList => SpiBus.Le;
    
    private SpiBus _spiBus;
	
    public SpiBus SpiBus
    {
        get => _spiBus;
        set
        {
            if (_spiBus == value) return;
            _spiBus = value;
            OnPropertyChanged(nameof(SpiBus));
            OnPropertyChanged(nameof(BusLeList));
            // Switching the bus replaces the LE pin with the new bus's first one, because the list
            // of choices has changed.
            SpiLePin = value.Le.First();
        }
    }
    
    [ObservableProperty]
    private SpiBusLe _spiLePin;

    protected override Module CreateModule()
    {
        var options = new SpiDeviceOptions(SpiBus, SpiLePin);
        var module = ModulesContainer.CreateModule(ModuleInfo, options);
        // Records the module on the LE pin it now occupies.
        SpiLePin.UsedBy.Add(module);
        return module;
    }
}
