/*
 * Registers the MW-SYNT01-0908 part as a MEF-exported module factory whose metadata describes an
 * SPI-connected integrated circuit, and builds the module instance from the host's service
 * provider and device options.
 */
using System.ComponentModel.Composition;
using System.Device.Spi;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.Models;
using TalneNex.PL1U.ViewModels;
using TalneNex.PL1U.Views;

namespace TalneNex.PL1U;

[Export(typeof(ModuleFactory))]
[ModuleMetadata(
    Id = "MW-SYNT01-0908",
    Title = "MW-SYNT01-0908",
    KitPartCategory = "Микросхемы интегральные",
    KitPartNumber = "MW-SYNT01-0908",
    Manufacturer = "ООО «ИПК «BririFen»",
    ManufacturerPartNumber = "iFSY-304-M36",
    InterfaceType = InterfaceType.Spi)]
public class MW_SYNT01_0908_Factory : ModuleFactory
{
    public override MW_SYNT01_0908_Module CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
    {
        // The cast throws InvalidCastException if the host passes options of any type other than
        // SpiDeviceOptions.
        return new MW_SYNT01_0908_Module(serviceProvider, (SpiDeviceOptions)deviceOptions);
    }
}
