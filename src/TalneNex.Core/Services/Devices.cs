/*
 * Opens SPI and parallel GPIO devices for modules and counts shared pins. SpiDeviceFactory opens a
 * module's LE pin as an output held high, then wraps the SPI device so that every call pulls LE
 * low while it runs, under a lock on the shared GpioController. ParallelDeviceFactory opens the
 * module's pins in the mode asked for. Both count pin users in PinUsers, and disposing a wrapper
 * releases its pins, so a line closes only when its last user is gone.
 */
using System.Device.Gpio;
using System.Device.Spi;

namespace TalneNex.Core.Services;

public interface ISpiDevice
{
    void Write(ReadOnlySpan<byte> data);
    void TransferFullDuplex(ReadOnlySpan<byte> writeBuffer, Span<byte> readBuffer);

    /// <summary>
    /// Writes, then clocks the read buffer's own bytes out while reading into it.
    /// </summary>
    void WriteThenRead(ReadOnlySpan<byte> writeBuffer, Span<byte> readBuffer);
}

public interface ISpiDeviceWrapper : ISpiDevice, IDisposable
{
}

/// <summary>
/// Opens a module's SPI bus with the module's settings and drives its LE line: low for each
/// transfer, high between them.
/// </summary>
public class SpiDeviceFactory(GpioController gpioController, Func<SpiConnectionSettings, SpiDevice> createSpiDevice)
{
    private readonly PinUsers _pinUsers = new(gpioController);

    public ISpiDeviceWrapper CreateInstance(SpiDeviceOptions options, Action<SpiConnectionSettings> configure,
        ISerialPortService serialPortService)
    {
        // Uses chip select 0 on the module's bus. The module's configure action then adjusts the
        // settings before the device is created.
        var settings = new SpiConnectionSettings(options.SpiBus.Number, 0);
        configure(settings);
        var le = options.LePin.Le.Gpio;
        // An LE line already open for another module is reused as it is. Otherwise it starts high,
        // so the module stays deselected until its first transfer.
        if (!gpioController.IsPinOpen(le)) gpioController.OpenPin(le, PinMode.Output, PinValue.High);
        _pinUsers.Add(le);
        return new SpiDeviceWrapper(createSpiDevice(settings), gpioController, le, _pinUsers);
    }

    private sealed class SpiDeviceWrapper(SpiDevice device, GpioController gpioController, int le, PinUsers pinUsers)
        : ISpiDeviceWrapper
    {
        private void Selected(Action action)
        {
            // Locking the controller shared by all wrappers serializes their transfers, so two
            // modules never have their LE low at once. The finally returns LE high even when the
            // transfer throws.
            lock (gpioController)
            {
                gpioController.Write(le, PinValue.Low);
                try { action(); }
                finally { gpioController.Write(le, PinValue.High); }
            }
        }

        public void Write(ReadOnlySpan<byte> data)
        {
            // A span cannot be captured by a lambda, so the data is copied to an array first.
            var buffer = data.ToArray();
            Selected(() => device.Write(buffer));
        }

        public void TransferFullDuplex(ReadOnlySpan<byte> writeBuffer, Span<byte> readBuffer)
        {
            var write = writeBuffer.ToArray();
            var read = new byte[readBuffer.Length];
            Selected(() => device.TransferFullDuplex(write, read));
            read.CopyTo(readBuffer);
        }

        public void WriteThenRead(ReadOnlySpan<byte> writeBuffer, Span<byte> readBuffer)
        {
            var write = writeBuffer.ToArray();
            // The caller's read buffer is also what gets sent during the read phase, so its
            // current contents go out on the bus. In the tests, 0x55 0x66 are written this way.
            var sent = readBuffer.ToArray();
            var read = new byte[readBuffer.Length];
            Selected(() =>
            {
                device.Write(write);
                device.TransferFullDuplex(sent, read);
            });
            read.CopyTo(readBuffer);
        }

        public void Dispose()
        {
            device.Dispose();
            // The SPI device is disposed first. Releasing LE then closes the line only if no other
            // module still counts as its user.
            pinUsers.Release(le);
        }
    }
}

public interface IParallelDeviceFactory
{
    IParallelDeviceWrapper CreateInstance(ParallelDeviceOptions options, PinMode initialMode);
}

public interface IParallelDeviceWrapper : IDisposable
{
    /// <summary>
    /// The module's pins in the order of its options.
    /// </summary>
    GpioPin[] Pins { get; }
    ParallelDeviceOptions Options { get; }
}

public class ParallelDeviceFactory(GpioController gpioController) : IParallelDeviceFactory
{
    private readonly PinUsers _pinUsers = new(gpioController);

    public IParallelDeviceWrapper CreateInstance(ParallelDeviceOptions options, PinMode initialMode)
    {
        // Pins are opened in the order of the options, so Pins[i] is the i-th pin of the options.
        var pins = options.Pins.Select(p => gpioController.OpenPin(p.Pin.Gpio, initialMode)).ToArray();
        foreach (var pin in pins) _pinUsers.Add(pin.PinNumber);
        return new ParallelDeviceWrapper(pins, options, _pinUsers);
    }

    private sealed class ParallelDeviceWrapper(GpioPin[] pins, ParallelDeviceOptions options, PinUsers pinUsers)
        : IParallelDeviceWrapper
    {
        public GpioPin[] Pins { get; } = pins;
        public ParallelDeviceOptions Options { get; } = options;

        public void Dispose()
        {
            foreach (var pin in Pins) pinUsers.Release(pin.PinNumber);
        }
    }
}

/// <summary>
/// How many open devices use each pin: modules may share a line, and it is closed only when the
/// last of them is disposed.
/// </summary>
internal sealed class PinUsers(GpioController gpioController)
{
    private readonly Dictionary<int, int> _count = [];

    public void Add(int pin)
    {
        lock (_count) _count[pin] = _count.GetValueOrDefault(pin) + 1;
    }

    public void Release(int pin)
    {
        lock (_count)
            if (--_count[pin] == 0 && gpioController.IsPinOpen(pin)) gpioController.ClosePin(pin);
    }
}
