/*
 * Wraps an SPI device, opened in mode 0 at 100 kHz, as a host module with a lazily built view
 * model and a view bound to it. Saved state passes through GenericSPIModuleData: LoadData stores
 * it for the view model's constructor, and SaveData prefers live view-model data over loaded data.
 */
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.GenericSPI.ViewModels;
using TalneNex.GenericSPI.Views;
using System;
using System.Device.Spi;
using System.Text.Json;

namespace TalneNex.GenericSPI;
public sealed class GenericSPIModule : ModuleInstance, IDisposable
{
    private readonly IModuleTools _moduleTools;
    private readonly ISpiDeviceWrapper _spiDevice;

    private GenericSPIVM? _model;
    private Avalonia.Controls.Control? _control;
    private GenericSPIModuleData? _loadedData;

    public GenericSPIModule(IServiceProvider serviceProvider, SpiDeviceOptions deviceOptions)
    {
        _moduleTools = serviceProvider.GetRequiredService<IModuleTools>();
        var spiFactory = serviceProvider.GetRequiredService<SpiDeviceFactory>();
        var serialPortService = serviceProvider.GetRequiredService<ISerialPortService>();

        _spiDevice = spiFactory.CreateInstance(
            deviceOptions,
            (SpiConnectionSettings settings) =>
            {
                settings.Mode = SpiMode.Mode0;
                settings.ClockFrequency = 100000; // 100 kHz
            },
            serialPortService);
    }

    /// <summary>
    /// Reading Control also creates this, so data loaded after the view is first shown never
    /// reaches the view model.
    /// </summary>
    public GenericSPIVM Model => _model ??= new(_spiDevice, _moduleTools, _loadedData);

    public override Avalonia.Controls.Control Control => _control ??= new MainView()
    {
        DataContext = Model
    };

    public override JsonElement? SaveData()
    {
        // Yields null when there is neither a view model nor loaded data, such as for a module
        // never shown or loaded.
        var viewModelData = _model?.GetData() ?? _loadedData;

        return viewModelData is null
            ? null
            : JsonSerializer.SerializeToElement(viewModelData);
    }

    public override void LoadData(JsonElement data)
        => _loadedData = JsonSerializer.Deserialize<GenericSPIModuleData>(data);

    public void Dispose()
    {
        // The view model is disposed before the device it was given.
        _model?.Dispose();
        _spiDevice?.Dispose();
    }
}

public record GenericSPIModuleData(string HexWriteValue, string HexReadValue);
