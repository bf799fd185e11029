/*
 * Exports through MEF the factory for the main-view module of the device. Its metadata matches the
 * block UI factory but sets no Id.
 */
using System.ComponentModel.Composition;
using TalneNex.Core;

namespace TalneNex.K1324MP10H4;

[Export(typeof(ModuleFactory))]
[ModuleMetadata(Title = "К1324МП10Н4", KitPartCategory = "В РАЗРАБОТКЕ", KitPartNumber = "НЕТ", Manufacturer = "Электрон-Маш", ManufacturerPartNumber = "К1324МП10Н4", InterfaceType = InterfaceType.Spi)]
public class K1324MP10H4ModuleFactory : ModuleFactory
{
    public override K1324MP10H4Module CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
    {
        // Passing options that are not SpiDeviceOptions makes this cast throw
        // InvalidCastException.
        return new K1324MP10H4Module(serviceProvider, (SpiDeviceOptions)deviceOptions);
    }
}
