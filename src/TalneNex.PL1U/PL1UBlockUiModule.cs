/*
 * Hosts a block-level UI for a device on SPI. The constructor opens the device. The first read of
 * Model or Control builds a private DI container that wires the device, the saved settings and a
 * seeded DeviceState into BlockUiMainVM. Settings come in through LoadData and go out through
 * SaveData, and Dispose releases both the device and the container.
 */
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.Models;
using TalneNex.PL1U.ViewModels;
using TalneNex.PL1U.Views;
using Avalonia.Controls;
using System;
using System.Text.Json;

namespace TalneNex.PL1U;

public sealed class PL1UBlockUiModule : ModuleInstance, IDisposable
{
    private ServiceProvider _services;

    private readonly IModuleTools _moduleTools;

    private readonly ISpiDeviceWrapper _spiDevice;

    private PL1UBlockUiModuleData _loadedData = new();

    private BlockUiMainVM _model;

    private Control _control;

    public PL1UBlockUiModule(IServiceProvider serviceProvider, SpiDeviceOptions deviceOptions)
    {
        _moduleTools = serviceProvider.GetRequiredService<IModuleTools>();

        var spiDeviceFactory = serviceProvider.GetRequiredService<SpiDeviceFactory>();
        var serialPortService = serviceProvider.GetRequiredService<ISerialPortService>();

        // The device is fixed to SPI mode 0 at 100 kHz and receives the serial port service as
        // well. It is opened at construction, before any settings are loaded.
        _spiDevice = spiDeviceFactory.CreateInstance(deviceOptions, (settings) =>
        {
            settings.Mode = System.Device.Spi.SpiMode.Mode0;
            settings.ClockFrequency = 100_000; // 100 kHz
        }, serialPortService);
    }

    /// <summary>
    /// The container is built only once, on first access, so LoadData must run before Model or
    /// Control is first read. A later load replaces _loadedData but does not reach the view model
    /// that was already built.
    /// </summary>
    public BlockUiMainVM Model => _model ??= (_services ??= ConfigureServices()).GetRequiredService<BlockUiMainVM>();

    public override Control Control => _control ??= new BlockUiMainView()
    {
        DataContext = Model
    };

    public override bool IsNumpadRequired => false;

    private ServiceProvider ConfigureServices()
    {
        var services = new ServiceCollection();

        services.AddSingleton((ISpiDevice)_spiDevice);
        services.AddSingleton<PL1UDevice>();

        services.AddSingleton(_moduleTools);
        services.AddSingleton(_loadedData);
        // DeviceState copies only the two division factors from the loaded settings, for example
        // 50 and 1000 when nothing was loaded.
        services.AddSingleton(new DeviceState() { ReferenceDividerDivisionFactor = _loadedData.ReferenceDividerDivisionFactor, InputFrequencyDivisionFactor = _loadedData.InputFrequencyDivisionFactor });

        services.AddSingleton<BlockUiMainVM>();

        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Until the view model exists, the loaded or default settings are written back unchanged, so
    /// saving an unopened module keeps them.
    /// </summary>
    public override JsonElement? SaveData() => JsonSerializer.SerializeToElement(_model?.GetData() ?? _loadedData);

    /// <summary>
    /// A JSON null yields a fresh default object instead of a null field. Properties missing from
    /// the JSON keep their initializer values.
    /// </summary>
    public override void LoadData(JsonElement data) => _loadedData = data.Deserialize<PL1UBlockUiModuleData>() ?? new();

    #region IDisposable

    public void Dispose()
    {
        _spiDevice.Dispose();

        _services?.Dispose();
    }

    #endregion
}

/// <summary>
/// Persisted settings; the initializers are the values a new module starts with.
/// </summary>
public class PL1UBlockUiModuleData
{
    public double Frequency { get; init; } = 100;

    public byte ReferenceDividerDivisionFactor { get; init; } = 50;

    public ushort InputFrequencyDivisionFactor { get; init; } = 1000;
}
