/*
 * Loads the board's SPI buses, I2C buses and GPIO pins from a JSON file into immutable arrays. It
 * also holds a fixed connected flag for ISerialPortService.
 */
using System.Collections.Immutable;
using System.Text.Json;
using TalneNex.Core.Devices;

namespace TalneNex.Core.Services;

/// <summary>
/// The board's buses and pins, read from its data file.
/// </summary>
public class AvailableDevices : IAvailableDevices
{
    /// <summary>
    /// A property missing from the file stays an empty array.
    /// </summary>
    public ImmutableArray<SpiBus> Spi { get; init; } = [];
    public ImmutableArray<I2cBus> I2c { get; init; } = [];
    public ImmutableArray<ParallelPin> Gpio { get; init; } = [];

    public static AvailableDevices Load(string path) => JsonSerializer.Deserialize<AvailableDevices>(File.ReadAllText(path))!;
}

public class SerialPortService(bool isConnected) : ISerialPortService
{
    public bool IsConnected { get; } = isConnected;
}
