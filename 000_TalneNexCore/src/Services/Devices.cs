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
    public ISpiDeviceWrapper CreateInstance(SpiDeviceOptions options, Action<SpiConnectionSettings> configure,
        ISerialPortService serialPortService)
    {
        var settings = new SpiConnectionSettings(options.SpiBus.Number, 0);
        configure(settings);
        var le = options.LePin.Le.Gpio;
        if (!gpioController.IsPinOpen(le)) gpioController.OpenPin(le, PinMode.Output, PinValue.High);
        return new SpiDeviceWrapper(createSpiDevice(settings), gpioController, le);
    }

    private sealed class SpiDeviceWrapper(SpiDevice device, GpioController gpioController, int le) : ISpiDeviceWrapper
    {
        private void Selected(Action action)
        {
            lock (gpioController)
            {
                gpioController.Write(le, PinValue.Low);
                try { action(); }
                finally { gpioController.Write(le, PinValue.High); }
            }
        }

        public void Write(ReadOnlySpan<byte> data)
        {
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
            if (gpioController.IsPinOpen(le)) gpioController.ClosePin(le);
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
    public IParallelDeviceWrapper CreateInstance(ParallelDeviceOptions options, PinMode initialMode)
    {
        var pins = options.Pins.Select(p => gpioController.OpenPin(p.Pin.Gpio, initialMode)).ToArray();
        return new ParallelDeviceWrapper(pins, options, gpioController);
    }

    private sealed class ParallelDeviceWrapper(GpioPin[] pins, ParallelDeviceOptions options, GpioController gpioController)
        : IParallelDeviceWrapper
    {
        public GpioPin[] Pins { get; } = pins;
        public ParallelDeviceOptions Options { get; } = options;

        public void Dispose()
        {
            foreach (var pin in Pins)
                if (gpioController.IsPinOpen(pin.PinNumber)) gpioController.ClosePin(pin.PinNumber);
        }
    }
}
