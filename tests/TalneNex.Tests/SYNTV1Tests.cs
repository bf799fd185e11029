/*
 * Drives the SYNTV1 module's screen in a headless program and checks the SPI words it puts in the
 * board log. It also covers the write-on-change mode, that a deleted module's view model can be
 * collected, and that its register settings survive a restart and an export followed by an import.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core.Controls;
using TalneNex.Services;
using TalneNex.SYNTV1;
using static TalneNex.Tests.TestProgram;

namespace TalneNex.Tests;

public class SYNTV1Tests
{
    private const string Id = "010i2";

    /// <summary>
    /// Keeps only the SPI lines of the board log, so other lines such as GPIO ones do not shift the
    /// counts and indices checked below.
    /// </summary>
    private static string[] SpiWrites(Func<string[]> board) => board().Where(l => l.StartsWith("SPI")).ToArray();

    [AvaloniaFact]
    public async Task Fields_set_on_its_screen_go_out_on_Запись_as_four_words_addressed_in_bits_1_0()
    {
        using var services = await TestProgram.Start();
        var view = Show(services.AddSpiModule(Id, bus: 1, le: 2));
        var boxes = view.GetLogicalDescendants().OfType<NumberBox>().ToArray();
        var board = TestProgram.WatchBoard();

        // Boxes and the check box are picked by their position among the screen's controls, so
        // reordering those controls moves these indices.
        boxes[1].Value = 100; // INT
        boxes[7].Value = 1000; // MOD
        view.GetLogicalDescendants().OfType<CheckBox>().First().IsChecked = true; // PRSC
        view.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == "Запись").Command!.Execute(null);

        var writes = SpiWrites(board);
        Assert.Equal(4, writes.Length);
        // In word 0, INT 100 shifted left by 18 gives 0x01900000. In word 1, MOD 1000 (0x3E8)
        // shifted left by two sits above address 1: 0xFA0 | 1 = 0xFA1.
        Assert.Equal("SPI 1 write 81900000", writes[0]);
        Assert.Equal("SPI 1 write 00000FA1", writes[1]);
        // The low two bits of each word, parsed as hex from its last eight characters, are the
        // register addresses 0 to 3 in order.
        Assert.Equal([0u, 1, 2, 3], writes.Select(w => Convert.ToUInt32(w[^8..], 16) & 3));
        // The first line logged since the watch began is a GPIO line, ahead of every SPI word.
        Assert.Equal("GPIO 26 Low", board()[0]);
    }

    [AvaloniaFact]
    public async Task Запись_при_изменении_writes_all_once_then_the_edited_register()
    {
        using var services = await TestProgram.Start();
        var module = services.AddSpiModule(Id);
        var view = Show(module);
        var board = TestProgram.WatchBoard();

        view.GetLogicalDescendants().OfType<CheckBox>().Single(c => (string?)c.Content == "Запись при изменении").IsChecked = true;
        // The log is not read at once: the test waits, then runs the queued UI-thread jobs before
        // counting the writes.
        await Task.Delay(150);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(4, SpiWrites(board).Length);

        // A fresh watch, so only the writes that follow the next edit are counted.
        board = TestProgram.WatchBoard();
        view.GetLogicalDescendants().OfType<NumberBox>().Last().Value = 5000; // TIMEFL
        await Task.Delay(150);
        Dispatcher.UIThread.RunJobs();
        // TIMEFL 5000 (0x1388) shifted left by 15 gives 0x09C40000, plus address 3 in bits 1:0.
        // The module was added without a bus, and the log shows bus 0.
        Assert.Equal(["SPI 0 write 09C40003"], SpiWrites(board));
    }

    [AvaloniaFact]
    public async Task A_deleted_modules_view_model_is_freed_though_its_register_settings_live_on()
    {
        using var services = await TestProgram.Start();
        var (viewModel, settings) = AddAndDelete(services);

        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        Assert.False(viewModel.IsAlive);
        // The settings stay reachable up to here, yet the view model was freed, so the settings
        // hold no reference back to it.
        GC.KeepAlive(settings);
    }

    /// <summary>
    /// NoInlining keeps the module and view model locals in this method's own frame, so nothing in
    /// the test's frame still roots them when it collects.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static (WeakReference, object) AddAndDelete(IServiceProvider services)
    {
        var module = services.AddSpiModule(Id);
        var viewModel = ((SYNTV1Module)module.Instance!).Model;
        services.GetRequiredService<ModulesContainer>().Remove(module);
        return (new WeakReference(viewModel), viewModel.DeviceState.Register0Settings);
    }

    [AvaloniaFact]
    public async Task Settings_survive_save_and_restart_and_export_and_import()
    {
        var services = await TestProgram.Start();
        var state = ((SYNTV1Module)services.AddSpiModule(Id).Instance!).Model.DeviceState;
        // INT is set as a decimal but checked back as 300u, so the value read from the segment is
        // a uint.
        state.Register0Settings.Segments["INT"].Value = 300m;
        state.Register2Settings.Segments["FBS"].Value = true;

        using var again = await TestProgram.Restart(services);
        var container = again.GetRequiredService<ModulesContainer>();
        Assert.Empty(container.ModulesLoadingErrors);
        var restored = ((SYNTV1Module)container.Modules.Single().Instance!).Model.DeviceState;
        Assert.Equal(300u, restored.Register0Settings.Segments["INT"].Value);
        Assert.Equal(true, restored.Register2Settings.Segments["FBS"].Value);

        var exported = container.ExportModules(container.Modules).GetRawText();
        using var other = await TestProgram.Start();
        var imported = other.GetRequiredService<ModulesContainer>().ImportModules(exported, out var errors);
        Assert.Empty(errors);
        var importedState = ((SYNTV1Module)imported.Single().Instance!).Model.DeviceState;
        Assert.Equal(300u, importedState.Register0Settings.Segments["INT"].Value);
        Assert.Equal(true, importedState.Register2Settings.Segments["FBS"].Value);
    }
}
