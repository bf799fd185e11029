/*
 * Wraps an SPI device in a host module whose block UI view is built on first use. The constructor
 * takes the shared tools, the SPI device factory and the serial port service from the host
 * provider, and creates the SPI device at once. The private container, device, state and BlockUIVM
 * are created lazily, the first time Model or Control is read. Saved settings come in through
 * LoadData and go out through SaveData as JSON. LoadData therefore has to run before Model is
 * first read, or the settings never reach the container.
 */
using System.Device.Gpio;
using System.Device.Spi;
using System.Text.Json;
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.K1324MP10H4.Device;
using TalneNex.K1324MP10H4.ViewModels;
using TalneNex.K1324MP10H4.Views;

namespace TalneNex.K1324MP10H4;

public sealed class K1324MP10H4BlockUIModule : ModuleInstance, IDisposable
{
    private ServiceProvider? _services;
    private ViewModels.BlockUIVM? _model;
    private Control? _control;

    private readonly ISpiDeviceWrapper _spiDevice;
    private readonly IModuleTools _moduleTools;

    K1324MP10H4ModuleData? _loadedData;

    public K1324MP10H4BlockUIModule(IServiceProvider serviceProvider, SpiDeviceOptions deviceOptions)
    {
        _moduleTools = serviceProvider.GetRequiredService<IModuleTools>();
        var spiDeviceFactory = serviceProvider.GetRequiredService<SpiDeviceFactory>();
        var serialPortService = serviceProvider.GetRequiredService<ISerialPortService>();

        _spiDevice = spiDeviceFactory.CreateInstance(deviceOptions, settings =>
        {
            settings.Mode = SpiMode.Mode0;
            // SPI mode 0 at 100000 Hz, that is 100 kHz.
            settings.ClockFrequency = 100000;
        }, serialPortService);
    }

    /// <summary>
    /// Both the container and the view model are built once, and later reads return the cached
    /// instance.
    /// </summary>
    public BlockUIVM Model => _model ??= (_services ??= ConfigureServices()).GetRequiredService<ViewModels.BlockUIVM>();

    public override Control Control
    {
        // The view gets Model as its DataContext, so reading Control also builds the container and
        // the view model.
        get => _control ??= new BlockUIMainView { DataContext = Model };
    }

    public override bool IsNumpadRequired => false;

    private ServiceProvider ConfigureServices()
    {
        var services = new ServiceCollection();
        // инжекция
        services.AddSingleton<ISpiDevice>(_spiDevice);
        services.AddSingleton<Device.K1324MP10H4Device>();
        services.AddSingleton<IModuleTools>(_moduleTools);
        // Registered only when LoadData ran before this point; otherwise the container holds no
        // K1324MP10H4ModuleData.
        if (_loadedData != null) services.AddSingleton(_loadedData);
        // модели
        services.AddSingleton<Models.DeviceState>();
        // модели представлений
        services.AddSingleton<ViewModels.BlockUIVM>();
        return services.BuildServiceProvider();
    }

    public override JsonElement? SaveData()
    {
        // Prefers live data from the view model. It falls back to the loaded data when the model
        // was never built or returned null, and returns null when neither exists.
        return (_model?.GetData() ?? _loadedData) is { } data ? JsonSerializer.SerializeToElement(data) : null;
    }

    public override void LoadData(JsonElement data)
    {
        _loadedData = JsonSerializer.Deserialize<K1324MP10H4ModuleData>(data);
    }
    
    /// <summary>
    /// The container disposes the singletons it created itself, but not instances it was handed, so
    /// the SPI device is disposed explicitly here.
    /// </summary>
    public void Dispose()
    {
        _spiDevice?.Dispose();
        _services?.Dispose();
    }
}
