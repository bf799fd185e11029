/*
 * Tests the board layer through the started program: SPI transfers with their LE line, parallel
 * pin setup and readback, and pins shared between modules. Each test records board activity with
 * TestProgram.WatchBoard and compares the list of GPIO and SPI events it returns.
 */
using System.Device.Gpio;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.GenericGpio;
using TalneNex.Services;

namespace TalneNex.Tests;

public class BoardTests
{
    [AvaloniaFact]
    public async Task Spi_transfers_reach_the_bus_with_the_modules_le_line_low_around_each()
    {
        using var services = await TestProgram.Start();
        var bus = services.GetRequiredService<IAvailableDevices>().Spi[1];
        using var spi = services.GetRequiredService<SpiDeviceFactory>().CreateInstance(new SpiDeviceOptions(bus, bus.Le[0]),
            s => s.Mode = System.Device.Spi.SpiMode.Mode3, services.GetRequiredService<ISerialPortService>());
        // Watching starts after the device is created, so opening the LE pin is not among the
        // recorded events.
        var board = TestProgram.WatchBoard();

        spi.Write([0xAB, 0xCD]);
        var read = new byte[2];
        spi.TransferFullDuplex([0x12, 0x34], read);
        var afterWrite = new byte[] { 0x55, 0x66 };
        spi.WriteThenRead([0x01], afterWrite);

        // Each of the three calls is framed by one Low and one High on the LE line. WriteThenRead
        // shows both of its phases inside a single frame.
        Assert.Equal(["GPIO 16 Low", "SPI 1 write ABCD", "GPIO 16 High",
            "GPIO 16 Low", "SPI 1 write 1234", "GPIO 16 High",
            "GPIO 16 Low", "SPI 1 write 01", "SPI 1 write 5566", "GPIO 16 High"], board());
        Assert.Equal([0x12, 0x34], read);
        Assert.Equal([0x55, 0x66], afterWrite);
    }

    [AvaloniaFact]
    public async Task Parallel_pins_open_in_the_given_mode_write_and_read_back()
    {
        using var services = await TestProgram.Start();
        var gpio = services.GetRequiredService<IAvailableDevices>().Gpio;
        var device = services.GetRequiredService<IParallelDeviceFactory>().CreateInstance(new ParallelDeviceOptions([gpio[1], gpio[3]]), PinMode.Output);
        var board = TestProgram.WatchBoard();

        device.Pins[1].Write(PinValue.High);
        device.Pins[1].SetPinMode(PinMode.Input);

        // Pins keep the order of the options: board pins 1 and 3 give GPIO 17 and 22.
        Assert.Equal([17, 22], device.Pins.Select(p => p.PinNumber));
        Assert.Equal(["GPIO 22 High"], board());
        Assert.True((bool)device.Pins[1].Read());
        device.Dispose();
        // Disposing the pin's only user closes it.
        Assert.False(services.GetRequiredService<GpioController>().IsPinOpen(22));
    }

    [AvaloniaFact]
    public async Task A_line_two_modules_share_stays_open_until_the_last_of_them_is_deleted()
    {
        using var services = await TestProgram.Start();
        var container = services.GetRequiredService<ModulesContainer>();
        var spi = new[] { services.AddSpiModule("", le: 2), services.AddSpiModule("", le: 2) };
        var gpio = new[] { services.AddParallelModule("GenericGpio", 1), services.AddParallelModule("GenericGpio", 1) };
        // Removing one module of each pair leaves the shared lines in use by the other module.
        container.Remove(spi[0]);
        container.Remove(gpio[0]);
        var board = TestProgram.WatchBoard();

        TestProgram.Press(TestProgram.Show(spi[1]), "Запись");
        ((GenericGpioVM)TestProgram.Show(gpio[1]).DataContext!).WriteParallel();

        Assert.Equal(["GPIO 6 Low", "SPI 0 write DEAD", "GPIO 6 High", "GPIO 4 Low"], board());
        container.Remove(spi[1]);
        container.Remove(gpio[1]);
        var controller = services.GetRequiredService<GpioController>();
        // Once the second module of each pair is removed, both lines are closed.
        Assert.False(controller.IsPinOpen(6) || controller.IsPinOpen(4));
    }
}
