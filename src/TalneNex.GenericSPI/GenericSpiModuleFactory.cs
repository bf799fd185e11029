using TalneNex.Core;
using TalneNex.Core.Services;
using System;
using System.ComponentModel.Composition;
using System.Device.Spi;

namespace TalneNex.GenericSPI;


[Export(typeof(ModuleFactory))]
[ModuleMetadata(Title = "SPI общего назначения", KitPartCategory = "Отладка", KitPartNumber = "", Manufacturer = "", ManufacturerPartNumber = "", InterfaceType = InterfaceType.Spi)]
public class GenericSPIModuleFactory : ModuleFactory
{
    /// <summary>
    /// The cast assumes the host passes SPI options for modules whose metadata declares
    /// InterfaceType.Spi; any other options type throws InvalidCastException.
    /// </summary>
    public override GenericSPIModule CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
        => new(serviceProvider, (SpiDeviceOptions)deviceOptions);
}
