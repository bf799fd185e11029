/*
 * Hosts the device module: it creates an SPI device at construction and builds a private service
 * container the first time Model is read, and that container supplies the view model the container
 * view binds to. On Windows a dummy device is registered in place of the SPI-backed one. Data from
 * LoadData reaches the container only if it arrives before that first read. SaveData prefers the
 * live model's data over the loaded copy.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Tortarex.Device;
using TalneNex.Tortarex.ViewModels;
using TalneNex.Core;
using TalneNex.Core.Services;

namespace TalneNex.Tortarex;

public sealed class TortarexModule(IServiceProvider serviceProvider, SpiDeviceOptions deviceOptions) : ModuleInstance, IDisposable
{
    private ServiceProvider? _services;
    /// <summary>
    /// Resolved from the host provider, then registered again in the private container so module
    /// view models can reach it.
    /// </summary>
    private readonly IModuleTools _moduleTools = serviceProvider.GetRequiredService<IModuleTools>();
    private TortarexVM? _model;
    private Avalonia.Controls.Control? _control;
    private readonly SpiDeviceOptions _deviceOptions = deviceOptions;
    /// <summary>
    /// Created on every platform, though only the non-Windows branch registers it. Dispose releases
    /// it either way.
    /// </summary>
    private readonly ISpiDeviceWrapper _spiDevice = serviceProvider.GetRequiredService<SpiDeviceFactory>()
        .CreateInstance(
            deviceOptions, 
            settings =>
            {
                // SPI mode 3 means clock polarity 1 and clock phase 1. The clock runs at 100 kHz.
                settings.Mode = System.Device.Spi.SpiMode.Mode3;
                settings.ClockFrequency = 100_000;
            }, 
            serviceProvider.GetRequiredService<ISerialPortService>());

    private TortarexModuleData? _loadedData;

    /// <summary>
    /// The container is built once and never rebuilt, so data loaded after this first read is not
    /// passed to the view models.
    /// </summary>
    public TortarexVM Model => _model ??= (_services ??= ConfigureServices()).GetRequiredService<TortarexVM>();

    public override Avalonia.Controls.Control Control => _control ??= new Views.ContainerView { DataContext = Model };
    public override bool IsNumpadRequired => false;

    private ServiceProvider ConfigureServices()
    {
        var serviceCollection = new ServiceCollection();

        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            serviceCollection.AddSingleton<ITortarexDevice, DummyTortarexDevice>();
        }
        else
        {
            serviceCollection.AddSingleton<ISpiDevice>(_spiDevice);
            serviceCollection.AddSingleton<ITortarexDevice, TortarexDevice>();
        }

        
        // All singletons in this container share this one messenger.
        serviceCollection.AddSingleton<IMessenger>(new WeakReferenceMessenger());
        serviceCollection.AddSingleton(_moduleTools);

        // TortarexModuleData is registered only when saved data exists, so consumers must cope with
        // it being absent.
        if (_loadedData is not null) 
            serviceCollection.AddSingleton(_loadedData);
        serviceCollection.AddSingleton<Models.DeviceState>();


        serviceCollection.AddSingleton<TortarexVM>();

        serviceCollection.AddSingleton<MainVM>();
        serviceCollection.AddSingleton<ConfigVM>();
        serviceCollection.AddSingleton<GeneralConfigPageVM>();
        serviceCollection.AddSingleton<ChannelsConfigPageVM>();
        serviceCollection.AddSingleton<ChannelConfigPageVMFactory>();
        serviceCollection.AddSingleton<ConfigurationsConfigPageVM>();
        serviceCollection.AddSingleton<ConfigurationConfigPageVMFactory>();
        serviceCollection.AddSingleton<FiltersConfigPageVM>();
        serviceCollection.AddSingleton<FilterConfigPageVMFactory>();
        serviceCollection.AddSingleton<OffsetsConfigPageVM>();
        serviceCollection.AddSingleton<GainsConfigPageVM>();
        
        return serviceCollection.BuildServiceProvider();
    }

    public override System.Text.Json.JsonElement? SaveData()
    {
        // If the model was never created, the last loaded data is saved again unchanged. If
        // neither exists, null is returned.
        TortarexModuleData? data = _model?.GetData() ?? _loadedData;
        
        return data is not null 
            ? System.Text.Json.JsonSerializer.SerializeToElement(data) 
            : null;
    }

    public override void LoadData(System.Text.Json.JsonElement data)
    {
        // A JSON null leaves _loadedData null, and the container is then built without module
        // data.
        _loadedData = System.Text.Json.JsonSerializer.Deserialize<TortarexModuleData>(data);
    }

    public void Dispose()
    {
        _spiDevice?.Dispose();
        _services?.Dispose();
    }
}
