// STAND-IN for the control board, which this machine does not have. Not the board's firmware or
// driver: pins and buses live in memory so the program can run. Every pin write and SPI transfer
// is recorded in StandInBoard.Log (and printed), in the order the program made them.
using System.Device.Gpio;
using System.Device.Spi;

namespace ControlBoard;

public static class StandInBoard
{
    private static readonly List<string> _log = [];

    /// <summary>
    /// "GPIO 5 Low", "SPI 0 write 0A0B", ... in the order they happened.
    /// </summary>
    public static IReadOnlyList<string> Log
    {
        get { lock (_log) return _log.ToArray(); }
    }

    internal static void Record(string entry)
    {
        lock (_log) _log.Add(entry);
        Console.WriteLine("[stand-in board] " + entry);
    }
}

/// <summary>
/// Stand-in GPIO chip: every pin keeps its mode and value in memory; an input reads what was last
/// written to it.
/// </summary>
public class StandInGpioDriver : GpioDriver
{
    private readonly Dictionary<int, (PinMode Mode, PinValue Value)> _pins = [];

    protected override int PinCount => 64;

    protected override void OpenPin(int pinNumber) => _pins.TryAdd(pinNumber, (PinMode.Input, PinValue.Low));

    protected override void ClosePin(int pinNumber) => _pins.Remove(pinNumber);

    protected override void SetPinMode(int pinNumber, PinMode mode) => _pins[pinNumber] = (mode, _pins[pinNumber].Value);

    protected override PinMode GetPinMode(int pinNumber) => _pins[pinNumber].Mode;

    protected override bool IsPinModeSupported(int pinNumber, PinMode mode) => true;

    protected override PinValue Read(int pinNumber) => _pins[pinNumber].Value;

    protected override void Write(int pinNumber, PinValue value)
    {
        _pins[pinNumber] = (_pins[pinNumber].Mode, value);
        StandInBoard.Record($"GPIO {pinNumber} {value}");
    }

    protected override WaitForEventResult WaitForEvent(int pinNumber, PinEventTypes eventTypes, CancellationToken cancellationToken) =>
        new() { TimedOut = true };

    protected override void AddCallbackForPinValueChangedEvent(int pinNumber, PinEventTypes eventTypes, PinChangeEventHandler callback)
    {
    }

    protected override void RemoveCallbackForPinValueChangedEvent(int pinNumber, PinChangeEventHandler callback)
    {
    }
}

/// <summary>
/// Stand-in SPI bus wired MISO to MOSI: a transfer reads back the bytes it writes.
/// </summary>
public class StandInSpiDevice(SpiConnectionSettings settings) : SpiDevice
{
    public override SpiConnectionSettings ConnectionSettings { get; } = settings;

    public override void Read(Span<byte> buffer) => TransferFullDuplex(new byte[buffer.Length], buffer);

    public override void Write(ReadOnlySpan<byte> buffer) => TransferFullDuplex(buffer, new byte[buffer.Length]);

    public override void TransferFullDuplex(ReadOnlySpan<byte> writeBuffer, Span<byte> readBuffer)
    {
        StandInBoard.Record($"SPI {ConnectionSettings.BusId} write {Convert.ToHexString(writeBuffer)}");
        writeBuffer[..Math.Min(writeBuffer.Length, readBuffer.Length)].CopyTo(readBuffer);
    }
}
