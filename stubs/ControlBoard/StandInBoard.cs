// STAND-IN for the control board, which this machine does not have. Not the board's firmware or
// driver: pins and buses live in memory so the program can run. Every pin write and SPI transfer
// is recorded in StandInBoard (and printed), in the order the program made them.
using System.Device.Gpio;
using System.Device.Spi;

namespace ControlBoard;

public static class StandInBoard
{
    private const int Kept = 1_000_000;
    private static readonly Queue<string> _log = [];
    private static long _count;

    /// <summary>
    /// How many entries were ever recorded.
    /// </summary>
    public static long Count
    {
        get { lock (_log) return _count; }
    }

    /// <summary>
    /// "GPIO 5 Low", "SPI 0 write 0A0B", ... recorded after the first <paramref name="count"/>, in
    /// the order they happened (only the newest entries are kept).
    /// </summary>
    public static string[] Since(long count)
    {
        lock (_log) return _log.Skip((int)Math.Max(0, count - (_count - _log.Count))).ToArray();
    }

    internal static void Record(string entry)
    {
        lock (_log)
        {
            _log.Enqueue(entry);
            _count++;
            if (_log.Count > Kept) _log.Dequeue();
        }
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
