/*
 * Connects a GPIO module to the host through an exported factory. The factory casts the generic
 * device options to parallel options and builds the module. The module gets its tools and a
 * parallel device from the service provider. The view model and the Main view are created on first
 * access and share one model, so data passed to LoadData reaches the model only if it arrives
 * before that first access.
 */
using System.ComponentModel.Composition;
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using System.Device.Gpio;
using System.Text.Json;

namespace TalneNex.GenericGpio;

[Export(typeof(ModuleFactory))]
[ModuleMetadata(
    Id = "GenericGpio",
    Title = "GPIO",
    KitPartCategory = "",
    KitPartNumber = "",
    Manufacturer = "",
    ManufacturerPartNumber = "",
    InterfaceType = InterfaceType.Parallel,
    ParallelPins = 0)]
public class GenericGpioModuleFactory : ModuleFactory
{
    public override GenericGpioModule CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
    {
        return new GenericGpioModule(serviceProvider, (ParallelDeviceOptions)deviceOptions);
    }
}

public sealed class GenericGpioModule : ModuleInstance, IDisposable
{
    private readonly IModuleTools _moduleTools;
    private readonly IParallelDeviceWrapper _parallelDevice;
    private GenericGpioVM? _model;
    private Control? _control;
    private GenericGpioModuleData? _loadedData;
    
    public GenericGpioModule(IServiceProvider serviceProvider, ParallelDeviceOptions deviceOptions)
    {
        _moduleTools = serviceProvider.GetRequiredService<IModuleTools>();
        var parallelDeviceFactory = serviceProvider.GetRequiredService<IParallelDeviceFactory>();

        // The device starts with every pin as an output; the view model later switches pins to
        // input for reads and back to output for writes.
        _parallelDevice = parallelDeviceFactory.CreateInstance(deviceOptions, PinMode.Output);
    }
    
    public GenericGpioVM Model => _model ??= new GenericGpioVM(_parallelDevice, _moduleTools, _loadedData);

    public override Avalonia.Controls.Control Control => _control ??= new Main { DataContext = Model };

    public override JsonElement? SaveData()
    {
        // A live model's current state takes priority; without one, the data from LoadData is
        // returned unchanged, or null if nothing was loaded.
        var data = _model?.GetData() ?? _loadedData;
        return data == null ? null : JsonSerializer.SerializeToElement(data);
    }

    public override void LoadData(JsonElement data)
    {
        _loadedData = JsonSerializer.Deserialize<GenericGpioModuleData>(data);
    }

    public void Dispose()
    {
        // The model is disposed first so its timer and throttle stop before the device they use is
        // disposed.
        _model?.Dispose();
        _parallelDevice?.Dispose();
    }
}
