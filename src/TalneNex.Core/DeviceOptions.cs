/*
 * Describes where a module is wired on the board, and converts that description to and from a JSON
 * form. The live options hold the board's bus, line and pin objects. ToJsonModel keeps only their
 * numbers, and ConvertBack looks those numbers up again in IAvailableDevices, so a saved module
 * only loads against board data that has those numbers. The JSON base type is polymorphic: it
 * writes a Spi, I2C or Parallel discriminator so the matching subclass is rebuilt.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;
using TalneNex.Core.Devices;
using TalneNex.Core.Services;

namespace TalneNex.Core;

/// <summary>
/// Where a module is wired on the control board.
/// </summary>
public abstract class DeviceOptions
{
    public abstract DeviceOptionsJsonModel ToJsonModel();
}

public class SpiDeviceOptions(SpiBus spiBus, SpiBusLe lePin) : DeviceOptions
{
    public SpiBus SpiBus { get; } = spiBus;
    public SpiBusLe LePin { get; } = lePin;

    public override DeviceOptionsJsonModel ToJsonModel() => new SpiDeviceOptionsJsonModel { SpiBus = SpiBus.Number, LePin = LePin.Number };
}

public class I2cDeviceOptions(I2cBus i2cBus, uint i2cAddress) : DeviceOptions
{
    public I2cBus I2cBus { get; } = i2cBus;
    public uint I2cAddress { get; } = i2cAddress;

    public override DeviceOptionsJsonModel ToJsonModel() => new I2cDeviceOptionsJsonModel { I2cBus = I2cBus.Number, I2cAddress = I2cAddress };
}

public class ParallelDeviceOptions(IEnumerable<ParallelPin> pins) : DeviceOptions
{
    /// <summary>
    /// Taken once into an immutable array, keeping the order given.
    /// </summary>
    public ImmutableArray<ParallelPin> Pins { get; } = pins.ToImmutableArray();

    public override DeviceOptionsJsonModel ToJsonModel() => new ParallelDeviceOptionsJsonModel { Pins = Pins.Select(p => p.Number).ToArray() };
}

/// <summary>
/// Saved form of DeviceOptions: numbers only, resolved against the board by ConvertBack.
/// </summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(SpiDeviceOptionsJsonModel), "Spi")]
[JsonDerivedType(typeof(I2cDeviceOptionsJsonModel), "I2C")]
[JsonDerivedType(typeof(ParallelDeviceOptionsJsonModel), "Parallel")]
public abstract class DeviceOptionsJsonModel
{
    /// <summary>
    /// Throws when a bus, line or pin is not on the board.
    /// </summary>
    public abstract DeviceOptions ConvertBack(IAvailableDevices devices);
}

public class SpiDeviceOptionsJsonModel : DeviceOptionsJsonModel
{
    public int SpiBus { get; set; }
    public int LePin { get; set; }

    public override DeviceOptions ConvertBack(IAvailableDevices devices)
    {
        // First throws InvalidOperationException when the saved bus number is not on the board.
        // The LE number is looked up only among that bus's own LE lines.
        var bus = devices.Spi.First(b => b.Number == SpiBus);
        return new SpiDeviceOptions(bus, bus.Le.First(l => l.Number == LePin));
    }
}

public class I2cDeviceOptionsJsonModel : DeviceOptionsJsonModel
{
    public int I2cBus { get; set; }
    public uint I2cAddress { get; set; }

    public override DeviceOptions ConvertBack(IAvailableDevices devices) =>
        new I2cDeviceOptions(devices.I2c.First(b => b.Number == I2cBus), I2cAddress);
}

public class ParallelDeviceOptionsJsonModel : DeviceOptionsJsonModel
{
    public IEnumerable<int> Pins { get; set; } = [];

    /// <summary>
    /// Each number is looked up among the board's GPIO pins, keeping the saved order.
    /// </summary>
    public override DeviceOptions ConvertBack(IAvailableDevices devices) =>
        new ParallelDeviceOptions(Pins.Select(n => devices.Gpio.First(p => p.Number == n)));
}
