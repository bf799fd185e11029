/*
 * Tests the MN075 module screen on SPI. Its boxes and pickers are packed into five 32-bit register
 * words, written on change, and saved, exported and imported. Each word carries its register
 * number in bits 29 to 31. The tests read that number by taking the last eight hex digits of a
 * logged write and shifting them right by 29. The last test packs register 1 directly, without the
 * screen.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core.Controls;
using TalneNex.MN075;
using TalneNex.MN075.Device;
using TalneNex.MN075.Models;
using TalneNex.MN075.ViewModels;
using TalneNex.Services;
using static TalneNex.Tests.TestProgram;

namespace TalneNex.Tests;

public class MN075Tests
{
    private const string Id = "PS-1367МН075-0805";

    /// <summary>
    /// Keeps only the SPI lines of the log, dropping the LE pin changes.
    /// </summary>
    private static string[] SpiWrites(Func<string[]> board) => board().Where(l => l.StartsWith("SPI")).ToArray();

    [AvaloniaFact]
    public async Task Values_and_pickers_set_on_its_screen_go_out_on_Запись_as_five_words_addressed_in_bits_29_to_31()
    {
        using var services = await TestProgram.Start();
        var view = Show(services.AddSpiModule(Id, bus: 0, le: 1));
        var boxes = view.GetLogicalDescendants().OfType<NumberBox>().ToArray();
        var pickers = view.GetLogicalDescendants().OfType<ComboBox>().ToArray();
        var board = TestProgram.WatchBoard();

        boxes[0].Value = 100; // INT
        boxes[4].Value = 1000; // MOD
        pickers[0].SelectedIndex = 2; // ST: second order
        view.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == "Запись").Command!.Execute(null);

        var writes = SpiWrites(board);
        Assert.Equal(5, writes.Length);
        // INT 100 is 0x64 in the low bits of word 0.
        Assert.Equal("SPI 0 write 04200064", writes[0]);
        // MOD 1000 is 0x3E8 in the low bits of word 2, whose top three bits 010 give address 2.
        Assert.Equal("SPI 0 write 591003E8", writes[2]);
        Assert.Equal([0u, 1, 2, 3, 4], writes.Select(w => Convert.ToUInt32(w[^8..], 16) >> 29));
        // LE 1 appears as GPIO 5 going low before the first word.
        Assert.Equal("GPIO 5 Low", board()[0]);
    }

    [AvaloniaFact]
    public async Task Запись_при_изменении_writes_all_once_then_the_edited_register()
    {
        using var services = await TestProgram.Start();
        var module = services.AddSpiModule(Id);
        var view = Show(module);
        var vm = ((MN075Module)module.Instance!).Model;
        var board = TestProgram.WatchBoard();

        vm.WriteOnChange = true;
        // Waits, then runs the queued dispatcher jobs so the writes caused by the switch have
        // reached the board before they are counted.
        await Task.Delay(150);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(5, SpiWrites(board).Length);

        board = TestProgram.WatchBoard();
        view.GetLogicalDescendants().OfType<ComboBox>().ElementAt(6).SelectedIndex = 0; // PFD: off
        await Task.Delay(150);
        Dispatcher.UIThread.RunJobs();
        // Only the register holding the PFD picker, address 4, is sent again.
        var write = Assert.Single(SpiWrites(board));
        Assert.Equal(4u, Convert.ToUInt32(write[^8..], 16) >> 29);
    }

    [AvaloniaFact]
    public async Task Settings_survive_save_and_restart_and_export_and_import()
    {
        var services = await TestProgram.Start();
        var vm = ((MN075Module)services.AddSpiModule(Id).Instance!).Model;
        vm.DeviceState.Register1Settings.FracValue = 12345;
        vm.SelectedMx = MainVM.MxElements[3];

        using var again = await TestProgram.Restart(services);
        var container = again.GetRequiredService<ModulesContainer>();
        var restored = ((MN075Module)container.Modules.Single().Instance!).Model;
        Assert.Equal(12345u, restored.DeviceState.Register1Settings.FracValue);
        Assert.Same(MainVM.MxElements[3], restored.SelectedMx);

        // The export is JSON, and its raw text is imported into a second, freshly started program.
        var exported = container.ExportModules(container.Modules).GetRawText();
        using var other = await TestProgram.Start();
        var imported = other.GetRequiredService<ModulesContainer>().ImportModules(exported, out var errors);
        Assert.Empty(errors);
        var vmImported = ((MN075Module)imported.Single().Instance!).Model;
        Assert.Equal(12345u, vmImported.DeviceState.Register1Settings.FracValue);
        // Picker entry 3 corresponds to MX.ALD in register 3.
        Assert.Equal(MX.ALD, vmImported.DeviceState.Register3Settings.MxMode);
    }

    [Fact]
    public void Register_fields_pack_into_their_bits_under_the_address_and_are_cut_to_their_width()
    {
        var full = new Register1Settings { FracValue = 0xABCDE, CurMode = (CUR)3, Eno0Enable = true, Eno2Enable = false, Eno3Enable = true };
        var overflow = new Register1Settings { FracValue = uint.MaxValue, Eno2Enable = false };

        // 0xABCDE fills the low 20 bits, address 1 in bits 29 to 31 gives the 0x20 of the top
        // byte, and the other fields set the remaining bits.
        Assert.Equal([0x24, 0x7A, 0xBC, 0xDE], full.ToRegister().GetBytes());
        // uint.MaxValue is cut to the 20-bit width, 0xFFFFF, so nothing spills into the address or
        // the other fields.
        Assert.Equal([0x20, 0x0F, 0xFF, 0xFF], overflow.ToRegister().GetBytes());
    }
}
