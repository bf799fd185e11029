/*
 * Tests the K1324MP10H4 module in both its plain and its block screen, chosen by module Id,
 * through the controls the user sees. Buttons are triggered by running their Command, and the
 * board log is reduced to SPI frames. Each frame is two bytes. The high nibble of the first byte
 * is the register number and its low nibble holds the read flag and the chip address; the second
 * byte is the register's value. The last test builds frames straight from the device class.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core.Controls;
using TalneNex.K1324MP10H4.Device;
using TalneNex.K1324MP10H4.ViewModels;
using TalneNex.Services;
using static TalneNex.Tests.TestProgram;

namespace TalneNex.Tests;

public class K1324MP10H4Tests
{
    /// <summary>
    /// The two Ids select the plain and the block screen; the theory tests run once with each.
    /// </summary>
    private const string Plain = "НЕТ", Block = "К1324МП10Н4-BlockUi";

    private static T[] All<T>(Control view) => view.GetVisualDescendants().OfType<T>().ToArray();

    /// <summary>
    /// Runs the button's Command directly instead of raising a click, and fails unless exactly one
    /// button has that content.
    /// </summary>
    private static void Click(Control view, string content) => All<Button>(view).Single(b => Equals(b.Content, content)).Command!.Execute(null);

    private static CheckBox Check(Control view, string content) => All<CheckBox>(view).Single(c => Equals(c.Content, content));

    [AvaloniaTheory, InlineData(Plain), InlineData(Block)]
    public async Task Write_sends_registers_0_to_9_with_the_chip_address(string id)
    {
        using var services = await TestProgram.Start();
        var view = Show(services.AddSpiModule(id));
        var board = TestProgram.WatchBoard();

        All<NumberBox>(view)[0].Value = 3;
        All<NumberBox>(view)[1].Value = 5;
        Click(view, "Запись");

        // The first box sets chip address 3, which appears in the low nibble of every frame, and
        // the second sets register 0 to 5. Registers 4, 6 and 7 carry non-zero starting values.
        Assert.Equal(["0305", "1300", "2300", "3300", "4360", "5300", "6350", "7310", "8300", "9300"], SpiFrames(board));
    }

    [AvaloniaTheory, InlineData(Plain), InlineData(Block)]
    public async Task Write_on_change_writes_all_once_then_the_changed_register(string id)
    {
        using var services = await TestProgram.Start();
        var view = Show(services.AddSpiModule(id));
        var board = TestProgram.WatchBoard();

        Check(view, "Запись при изменении").IsChecked = true;
        await Settle();
        All<NumberBox>(view)[2].Value = 7;
        await Settle();

        // Turning the option on writes all ten registers once at address 0. The later edit sends
        // only register 1 with value 7.
        Assert.Equal(["0000", "1000", "2000", "3000", "4060", "5000", "6050", "7010", "8000", "9000", "1007"], SpiFrames(board));
    }

    [AvaloniaFact]
    public async Task Read_after_write_shows_the_adc_byte_the_bus_returned()
    {
        using var services = await TestProgram.Start();
        var view = Show(services.AddSpiModule(Plain));
        ((MainVM)view.DataContext!).DeviceState.Register8Settings.AdcoutValue = 0x142;
        var board = TestProgram.WatchBoard();

        Click(view, "Чтение после записи");

        // The ADC value 0x142 is sent as its low byte, 0x42. The read frame 8842 has the read flag
        // 0x08 set at address 0, and the byte returned, 0x42, is shown as 66.
        Assert.Equal(["8042", "9000", "8842"], SpiFrames(board)[^3..]);
        Assert.Contains(All<TextBlock>(view), t => t.Text == "66");
    }

    [AvaloniaFact]
    public async Task Block_write_with_st_conv_polls_register_9_lights_the_end_of_conversion_and_reads_the_adc_byte()
    {
        using var services = await TestProgram.Start();
        var view = Show(services.AddSpiModule(Block));
        ((BlockUIVM)view.DataContext!).DeviceState.Register8Settings.AdcoutValue = 0x142;
        var board = TestProgram.WatchBoard();
        var eoc = All<Ellipse>(view).Single();
        Assert.Equal(Colors.Gray, ((ISolidColorBrush)eoc.Fill!).Color);

        All<NumberBox>(view)[0].Value = 3;
        Check(view, "Начало преобразования АЦП").IsChecked = true;
        Click(view, "Запись");
        await Settle();

        // With start conversion set, register 7 goes out with value 18. The module then polls
        // register 9 with the read flag at address 3 (9B), lights the end-of-conversion lamp
        // green, and reads register 8 (8B).
        Assert.Equal(["7318", "8342", "9300", "9B00", "8B42"], SpiFrames(board)[^5..]);
        Assert.Equal(Colors.LimeGreen, ((ISolidColorBrush)eoc.Fill!).Color);
        Assert.Contains(All<TextBlock>(view), t => t.Text == "66");
    }

    [AvaloniaTheory, InlineData(Plain), InlineData(Block)]
    public async Task Settings_survive_save_and_restart(string id)
    {
        var services = await TestProgram.Start();
        All<NumberBox>(Show(services.AddSpiModule(id)))[1].Value = 5;

        using var again = await TestProgram.Restart(services);

        // NumberBox values are decimal, hence 5m.
        Assert.Equal(5m, All<NumberBox>(Show(again.GetRequiredService<ModulesContainer>().Modules.Single()))[1].Value);
    }

    [Fact]
    public void Frame_is_id_rw_and_address_then_the_registers_low_byte()
    {
        // Building frames needs no bus, so null is passed.
        var device = new K1324MP10H4Device(null!);

        device.SetAddress(5);
        // Register 7 at address 5 gives 0x75, and VTEMP_OUT_EN alone sets 0x10 in the value byte.
        Assert.Equal([0x75, 0x10], device.GetBytes(new Register7 { VTEMP_OUT_EN = true }));
        // A register's Default is that register with its own defaults (LIN_RSEL 10 in register 4).
        Assert.Equal([0x15, 0x00], device.GetBytes(Register1.Default));
        Assert.Equal([0x45, 0x0A], device.GetBytes(Register4.Default));

        device.SetAddress(9);
        device.SetReadWriteMode(true);
        // With the read flag 0x08 and address 9 the first byte is 0x09. DCOFF_I 0xFF comes out as
        // 0x7F, so the field is cut to seven bits.
        Assert.Equal([0x09, 0x7F], device.GetBytes(new Register0 { DCOFF_I = 0xFF }));
    }
}
