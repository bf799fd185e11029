/*
 * Exports the factory through MEF so the host can discover the block UI variant of this SPI device
 * module. CreateInstance casts the options it is given to SpiDeviceOptions and then builds the
 * module.
 */
using System.ComponentModel.Composition;
using TalneNex.Core;

namespace TalneNex.K1324MP10H4;

[Export(typeof(ModuleFactory))]
[ModuleMetadata(Id = "К1324МП10Н4-BlockUi", Title = "К1324МП10Н4*", KitPartCategory = "В РАЗРАБОТКЕ", KitPartNumber = "НЕТ", Manufacturer = "Электрон-Маш", ManufacturerPartNumber = "К1324МП10Н4", InterfaceType = InterfaceType.Spi)]
public class K1324MP10H4BlockUIModuleFactory : ModuleFactory
{
    public override K1324MP10H4BlockUIModule CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
    {
        // The cast throws InvalidCastException if the host passes options of any other kind.
        return new K1324MP10H4BlockUIModule(serviceProvider, (SpiDeviceOptions)deviceOptions);
    }
}
