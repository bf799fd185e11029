/*
 * Registers the К1324ПЛ1У block UI module as a MEF-exported module factory with SPI-interface
 * metadata, and creates a PL1UBlockUiModule from the host's service provider and device options.
 */
using System.ComponentModel.Composition;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.Models;
using TalneNex.PL1U.ViewModels;
using TalneNex.PL1U.Views;

namespace TalneNex.PL1U;

[Export(typeof(ModuleFactory))]
[ModuleMetadata(Id = "PS-К1324ПЛ1У-0805-BlockUi",
    Title = "К1324ПЛ1У*",
    KitPartCategory = "Микросхемы интегральные",
    KitPartNumber = "PS-К1324ПЛ1У-0805",
    Manufacturer = "ООО «ИПК «BririFen»",
    ManufacturerPartNumber = "К1324ПЛ1У",
    InterfaceType = InterfaceType.Spi)]
public class PL1UBlockUiModuleFactory : ModuleFactory
{
    public override PL1UBlockUiModule CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
    {
        // The options must be SpiDeviceOptions, because any other type makes this cast throw
        // InvalidCastException.
        return new PL1UBlockUiModule(serviceProvider, (SpiDeviceOptions)deviceOptions);
    }
}
