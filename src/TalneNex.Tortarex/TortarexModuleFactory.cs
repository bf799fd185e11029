/*
 * Exports a MEF factory that advertises the AD7124-8 SPI ADC metadata and builds a TortarexModule
 * from the service provider and the device options.
 */
using TalneNex.Core;
using System;
using System.ComponentModel.Composition;

namespace TalneNex.Tortarex
{
    [Export(typeof(ModuleFactory))]
    [ModuleMetadata(Title = "AD7124-8", KitPartCategory = "АЦП", KitPartNumber = "AD7124-8", Manufacturer = "Analog Devices", ManufacturerPartNumber = "AD7124-8", InterfaceType = InterfaceType.Spi)]
    public class TortarexModuleFactory : ModuleFactory
    {
        public TortarexModuleFactory() { }

        public override TortarexModule CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
        {
            // The cast throws InvalidCastException unless the options are SpiDeviceOptions,
            // matching the SPI interface declared in the metadata.
            return new TortarexModule(serviceProvider, (SpiDeviceOptions)deviceOptions);
        }
    }
}
