/*
 * Wraps an SPI device in a host module whose main view and MainVM are created lazily, on the first
 * read of Model or Control. The constructor resolves the tools, the SPI factory and the serial
 * port service from the host provider and creates the SPI device immediately. Settings restored by
 * LoadData are put into the private container only if they arrive before it is built. SaveData
 * serializes either the live view model data or those loaded settings. Dispose releases the SPI
 * device and, if it was built, the container.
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

public sealed class K1324MP10H4Module : ModuleInstance, IDisposable
{
    private ServiceProvider? _services;
    private ViewModels.MainVM? _model;
    private Control? _control;

    private readonly ISpiDeviceWrapper _spiDevice;
    private readonly IModuleTools _moduleTools;

    K1324MP10H4ModuleData? _loadedData;

    public K1324MP10H4Module(IServiceProvider serviceProvider, SpiDeviceOptions deviceOptions)
    {
        _moduleTools = serviceProvider.GetRequiredService<IModuleTools>();
        var spiDeviceFactory = serviceProvider.GetRequiredService<SpiDeviceFactory>();
        var serialPortService = serviceProvider.GetRequiredService<ISerialPortService>();

        _spiDevice = spiDeviceFactory.CreateInstance(deviceOptions, settings =>
        {
            settings.Mode = SpiMode.Mode0;
            // SPI mode 0 at a 100 kHz clock.
            settings.ClockFrequency = 100000;
        }, serialPortService);
    }

    /// <summary>
    /// The first read builds the container and resolves MainVM, and every later read reuses them.
    /// </summary>
    public MainVM Model => _model ??= (_services ??= ConfigureServices()).GetRequiredService<ViewModels.MainVM>();

    public override Control Control
    {
        // Assigning Model as DataContext means a first read of Control also builds the container.
        get => _control ??= new MainView { DataContext = Model };
    }

    public override bool IsNumpadRequired => false;

    private ServiceProvider ConfigureServices()
    {
        var services = new ServiceCollection();
        // инжекция
        services.AddSingleton<ISpiDevice>(_spiDevice);
        services.AddSingleton<Device.K1324MP10H4Device>();
        services.AddSingleton<IModuleTools>(_moduleTools);
        // Skipped when LoadData has not run yet, so the container then has no
        // K1324MP10H4ModuleData.
        if (_loadedData != null) services.AddSingleton(_loadedData);
        // модели
        services.AddSingleton<Models.DeviceState>();
        // модели представлений
        services.AddSingleton<ViewModels.MainVM>();
        return services.BuildServiceProvider();
    }

    public override JsonElement? SaveData()
    {
        // Data from the view model wins. If the model was never built or returned null, the last
        // loaded data is used; with neither, the result is null.
        return (_model?.GetData() ?? _loadedData) is { } data ? JsonSerializer.SerializeToElement(data) : null;
    }

    public override void LoadData(JsonElement data)
    {
        _loadedData = JsonSerializer.Deserialize<K1324MP10H4ModuleData>(data);
    }
    
    /// <summary>
    /// Externally supplied instances such as _spiDevice are not disposed by the container, so they
    /// are released here before the container itself.
    /// </summary>
    public void Dispose()
    {
        _spiDevice?.Dispose();
        _services?.Dispose();
    }
}
