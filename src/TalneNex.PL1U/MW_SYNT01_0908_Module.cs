/*
 * Wraps one SPI-attached part as a host module. The constructor opens the SPI device. A private DI
 * container holds the device, the shared tools, the loaded settings and an initial DeviceState,
 * and it is built lazily the first time Model or Control is read. Settings come in through
 * LoadData and seed that container once. SaveData writes them back out from the view model if one
 * exists, and Dispose releases the SPI device and the container.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.Models;
using TalneNex.PL1U.ViewModels;
using TalneNex.PL1U.Views;
using System.Device.Spi;

namespace TalneNex.PL1U;

public sealed class MW_SYNT01_0908_Module : ModuleInstance, IDisposable
{
    readonly ISpiDeviceWrapper _spiDevice;
    readonly IModuleTools _moduleTools;
    /// <summary>
    /// LoadData replaces this. It is read when the container is built, and by SaveData while no
    /// view model exists.
    /// </summary>
    MW_SYNT01_0908_ModuleData _loadedData = new();
    ServiceProvider? _services;

    private MW_SYNT01_0908_MainVM? _model;
    /// <summary>
    /// The first read builds the container, so settings loaded after that point no longer reach the
    /// existing view model or DeviceState.
    /// </summary>
    public MW_SYNT01_0908_MainVM? Model
        => _model ?? (_model = (_services ?? (_services = ConfigureServices())).GetRequiredService<MW_SYNT01_0908_MainVM>());
    private Control? _control;
    public MW_SYNT01_0908_Module(IServiceProvider serviceProvider, SpiDeviceOptions deviceOptions)
    {
        _moduleTools = serviceProvider.GetRequiredService<IModuleTools>();
        var spiDeviceFactory = serviceProvider.GetRequiredService<SpiDeviceFactory>();
        var serialPortService = serviceProvider.GetRequiredService<ISerialPortService>();

        // Using SPI mode (0,0)
        _spiDevice = spiDeviceFactory.CreateInstance(deviceOptions, settings =>
        {
            settings.Mode = SpiMode.Mode0;
            // The clock is 100_000 Hz, that is 100 kHz.
            settings.ClockFrequency = 100_000;
        }, serialPortService);
    }

    public override Control? Control
        => _control ?? (_control = new MW_SYNT01_0908_MainView
        {
            DataContext = Model
        });

    public override bool IsNumpadRequired => false;

    ServiceProvider ConfigureServices()
    {
        var services = new ServiceCollection();
        services.AddSingleton<ISpiDevice>(_spiDevice);
        services.AddSingleton<PL1UDevice>();
        services.AddSingleton(_moduleTools);
        services.AddSingleton(_loadedData);

        services.AddSingleton(new DeviceState()
        {
            InputFrequencyDivisionFactor = _loadedData.InputFrequencyDivisionFactor,
            ReferenceDividerDivisionFactor = _loadedData.ReferenceDividerDivisionFactor,
            MultiplexerEnable = _loadedData.MultiplexerEnable,
            OutputMultiplexerOperatingMode = _loadedData.OutputMultiplexerOperatingMode,
            CaptureDetectorOperatingMode = _loadedData.CaptureDetectorOperatingMode,
            CaptureDetectorDividerDivisionFactor = _loadedData.CaptureDetectorDividerDivisionFactor,
            PreDividerFrequencyOperatingMode = _loadedData.PreDividerFrequencyOperatingMode
        });

        services.AddSingleton<MW_SYNT01_0908_MainVM>();
        return services.BuildServiceProvider();
    }

    public override JsonElement? SaveData()
    {
        // Until Model has been read, the loaded settings are written back unchanged.
        var data = _model?.GetData() ?? _loadedData;

        return JsonSerializer.SerializeToElement(data);
    }

    public override void LoadData(JsonElement data)
    {
        // A JSON null yields a default-valued data object instead of null.
        _loadedData = JsonSerializer.Deserialize<MW_SYNT01_0908_ModuleData>(data) ?? new();
    }

    public void Dispose()
    {
        _spiDevice.Dispose();
        // The container exists only if Model or Control was read.
        _services?.Dispose();
    }
}
