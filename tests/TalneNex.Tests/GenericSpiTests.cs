/*
 * Exercises the generic SPI module screen: a write value typed in hex, binary or decimal, the
 * three transfer buttons, and the entered values kept across a restart. Every transfer is framed
 * by the LE pin going low and then high again, which the board log shows as GPIO lines around the
 * SPI lines. The expected responses equal the words sent, so the response fields show what the
 * test bus returned during the transfer.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.GenericSPI.ViewModels;
using TalneNex.Services;
using static TalneNex.Tests.TestProgram;

namespace TalneNex.Tests;

public class GenericSpiTests
{
    // The generic SPI module gives no Id and no kit part number.
    private const string Id = "";

    [AvaloniaFact]
    public async Task A_value_entered_in_one_base_shows_in_the_others_and_characters_outside_the_base_are_dropped()
    {
        using var services = await TestProgram.Start();
        var vm = Open<GenericSPIVM>(services.AddSpiModule(Id), out var view);
        var write = view.GetVisualDescendants().OfType<TextBox>().Take(3).ToArray(); // hex, binary, decimal

        write[2].Text = "500";
        // 500 is 0x1F4 and binary 111110100. The bits field counts four per hex digit, so three
        // digits give 12.
        Assert.Equal(("1F4", "111110100", "12"), (vm.HexWriteValue, vm.BinWriteValue, vm.BitsWriteValue));
        write[1].Text = "1012";
        // The 2 is not a binary digit and is dropped, leaving 101, which is 5.
        Assert.Equal(("5", "5"), (vm.HexWriteValue, vm.DecWriteValue));
        write[0].Text = "0x2g"; // the "0" of "0x" stays as a leading zero
        // x and g are dropped, leaving 02: decimal 2, and two hex digits give 8 bits.
        Assert.Equal(("02", "2", "8"), (vm.HexWriteValue, vm.DecWriteValue, vm.BitsWriteValue));
    }

    [AvaloniaFact]
    public async Task Write_sends_the_write_value_with_the_le_line_low()
    {
        using var services = await TestProgram.Start();
        Open<GenericSPIVM>(services.AddSpiModule(Id, bus: 0, le: 1), out var view);
        var board = TestProgram.WatchBoard();

        Press(view, "Запись");

        // Nothing was entered, so the module's starting write value is sent. LE 1 shows in the log
        // as GPIO 5.
        Assert.Equal(["GPIO 5 Low", "SPI 0 write DEAD", "GPIO 5 High"], board());
    }

    [AvaloniaFact]
    public async Task Write_and_read_fills_the_response_with_what_the_bus_returned_during_the_write()
    {
        using var services = await TestProgram.Start();
        var vm = Open<GenericSPIVM>(services.AddSpiModule(Id), out var view);
        vm.DecWriteValue = "500";
        var board = TestProgram.WatchBoard();

        Press(view, "Запись и чтение");

        Assert.Equal(["GPIO 5 Low", "SPI 0 write 01F4", "GPIO 5 High"], board());
        // Decimal 500 goes out as 01F4, padded to two bytes, and the four-digit response counts as
        // 16 bits.
        Assert.Equal(("01F4", "500", "16"), (vm.HexResponceValue, vm.DecResponceValue, vm.BitsResponceValue));
    }

    [AvaloniaFact]
    public async Task Read_after_write_sends_the_read_value_after_the_write_and_fills_the_response()
    {
        using var services = await TestProgram.Start();
        var vm = Open<GenericSPIVM>(services.AddSpiModule(Id), out var view);
        vm.HexReadValue = "ABC";
        var board = TestProgram.WatchBoard();

        Press(view, "Чтение после записи");

        // Both transfers happen inside one LE-low window, and the response is taken from the
        // second one, the read value.
        Assert.Equal(["GPIO 5 Low", "SPI 0 write DEAD", "SPI 0 write 0ABC", "GPIO 5 High"], board());
        Assert.Equal(("0ABC", "2748"), (vm.HexResponceValue, vm.DecResponceValue));
    }

    [AvaloniaFact]
    public async Task Write_and_read_values_survive_save_and_restart()
    {
        var services = await TestProgram.Start();
        var vm = Open<GenericSPIVM>(services.AddSpiModule(Id), out _);
        (vm.DecWriteValue, vm.HexReadValue) = ("4660", "ABC");

        using var again = await TestProgram.Restart(services);
        var restored = Open<GenericSPIVM>(again.GetRequiredService<ModulesContainer>().Modules[0], out _);

        // 4660 is 0x1234, and the read value ABC is 2748 with 12 bits.
        Assert.Equal(("1234", "4660", "ABC", "2748", "12"),
            (restored.HexWriteValue, restored.DecWriteValue, restored.HexReadValue, restored.DecReadValue, restored.BitsReadValue));
    }
}
