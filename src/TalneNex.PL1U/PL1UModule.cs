/*
 * Hosts the main UI for a device on SPI and stores its whole configuration as one register value.
 * The constructor opens the device in SPI mode 0 at 100 kHz. The first read of Model or Control
 * builds a private container holding the device, PL1UDevice, a DeviceState and MainVM. LoadData
 * feeds the register into that DeviceState, so it must come before first access, while SaveData
 * reads the register back from the view model.
 */
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.Models;
using TalneNex.PL1U.ViewModels;
using TalneNex.PL1U.Views;
using System;
using System.Device.Spi;
using System.Text.Json;
using Avalonia.Controls;

namespace TalneNex.PL1U;

public sealed class PL1UModule : ModuleInstance, IDisposable
{
    private ServiceProvider _services;

    private readonly IModuleTools _moduleTools;

    private readonly ISpiDeviceWrapper _spiDevice;

    /// <summary>
    /// Stays null until LoadData runs; a null value selects a default DeviceState.
    /// </summary>
    private PL1UModuleData _loadedData;

    private MainVM _model;

    private Control _control;

    public PL1UModule(IServiceProvider serviceProvider, SpiDeviceOptions deviceOptions)
    {
        _moduleTools = serviceProvider.GetRequiredService<IModuleTools>();

        var spiDeviceFactory = serviceProvider.GetRequiredService<SpiDeviceFactory>();
        var serialPortService = serviceProvider.GetRequiredService<ISerialPortService>();

        _spiDevice = spiDeviceFactory.CreateInstance(deviceOptions, (settings) =>
        {
            settings.Mode = SpiMode.Mode0;
            settings.ClockFrequency = 100_000; // 100 kHz
        }, serialPortService);
    }

    public MainVM Model => _model ??= (_services ??= ConfigureServices()).GetRequiredService<MainVM>();

    public override Control Control => _control ??= new MainView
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
        // A loaded register is decoded through ControlRegister into the starting state.
        services.AddSingleton(_loadedData == null ? new DeviceState() : DeviceState.FromRegister(new ControlRegister(_loadedData.Register)));

        services.AddSingleton<MainVM>();

        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Returns null only when neither a view model nor loaded data exists, so a module that was
    /// never opened or loaded saves nothing.
    /// </summary>
    public override JsonElement? SaveData() => (_model?.GetData() ?? _loadedData) is { } data ? JsonSerializer.SerializeToElement(data) : null;

    /// <summary>
    /// A JSON null still leaves _loadedData null despite the null-forgiving operator, and
    /// ConfigureServices then falls back to a default DeviceState.
    /// </summary>
    public override void LoadData(JsonElement data) => _loadedData = data.Deserialize<PL1UModuleData>()!;

    #region IDisposable

    public void Dispose()
    {
        _spiDevice?.Dispose();

        _services?.Dispose();
    }

    #endregion
}

public class PL1UModuleData
{
    public required ulong Register { get; init; }
}
