/*
 * Exports, for MEF discovery, a module factory whose metadata describes an SPI part, and creates
 * PL1UModule instances from it.
 */
using TalneNex.Core;
using System;
using System.ComponentModel.Composition;

namespace TalneNex.PL1U;

[Export(typeof(ModuleFactory))]
[ModuleMetadata(
    Title = "К1324ПЛ1У",
    KitPartCategory = "Микросхемы интегральные",
    KitPartNumber = "PS-К1324ПЛ1У-0805",
    Manufacturer = "ООО «ИПК «Электрон-Маш»",
    ManufacturerPartNumber = "К1324ПЛ1У",
    InterfaceType = InterfaceType.Spi
)]
public class PL1UModuleFactory : ModuleFactory
{
    /// <summary>
    /// The options must be SpiDeviceOptions; any other DeviceOptions type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public override PL1UModule CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions) => new(serviceProvider, (SpiDeviceOptions)deviceOptions);
}
