/*
 * Drives the GenericGpio module screen on a two- or three-pin parallel bus. It checks the number
 * against the pin checkboxes, explicit and automatic writes, reads, and saved settings. Each test
 * opens the module through TestProgram and starts a board log after setup, so only the GPIO writes
 * under test appear. It then acts through the view-model or a labelled button. The expected logs
 * show that the first configured pin carries the least significant bit, while PinsState lists the
 * most significant bit first.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.GenericGpio;
using TalneNex.Services;
using static TalneNex.Tests.TestProgram;

namespace TalneNex.Tests;

public class GenericGpioTests
{
    [AvaloniaFact]
    public async Task Number_and_pin_checkboxes_follow_each_other_and_a_number_above_the_maximum_is_clamped()
    {
        using var services = await TestProgram.Start();
        var vm = Open<GenericGpioVM>(services.AddParallelModule("GenericGpio", 1, 2, 3), out _);

        vm.Number = 100;
        // Three pins hold at most 7, so 100 is clamped to that.
        Assert.Equal(7u, vm.Number);
        vm.Number = 6;
        // 6 is binary 110, and PinsState[0] is the most significant bit.
        Assert.Equal([true, true, false], vm.PinsState.Select(p => p.State));
        vm.PinsState[0].State = false;
        // Clearing the top bit of 110 leaves 010, which is 2.
        Assert.Equal(2u, vm.Number);
    }

    [AvaloniaFact]
    public async Task Write_drives_exactly_the_ticked_pins()
    {
        using var services = await TestProgram.Start();
        var vm = Open<GenericGpioVM>(services.AddParallelModule("GenericGpio", 1, 2, 3), out var view);
        vm.PinsState[0].State = vm.PinsState[1].State = true;
        var board = TestProgram.WatchBoard();

        Press(view, "Запись");

        // The ticked pins give 6. Bit 0 goes to the first configured pin, GPIO 4, so it is Low
        // while GPIO 17 and GPIO 18 are High.
        Assert.Equal(["GPIO 4 Low", "GPIO 17 High", "GPIO 18 High"], board());
        Assert.True(vm.PinsWritten);
        vm.Number = 1;
        // Changing the number after a write marks the pins as no longer matching it.
        Assert.False(vm.PinsWritten);
    }

    [AvaloniaFact]
    public async Task Auto_write_writes_at_once_then_the_newest_number_after_the_set_interval()
    {
        using var services = await TestProgram.Start();
        var vm = Open<GenericGpioVM>(services.AddParallelModule("GenericGpio", 1, 2), out _);
        vm.AutoWriteMaxRate = 300;
        var board = TestProgram.WatchBoard();

        // Switching auto write on writes the current number, 0, straight away. The two changes
        // that follow fall inside the interval, so 1 is skipped and only 2 is written later.
        vm.AutoWrite = true;
        vm.Number = 1;
        vm.Number = 2;
        Assert.Equal(["GPIO 4 Low", "GPIO 17 Low"], board());

        await Until(() => board().Length == 4);
        // The second write is 2, binary 10: GPIO 4 Low, GPIO 17 High.
        Assert.Equal(["GPIO 4 Low", "GPIO 17 Low", "GPIO 4 Low", "GPIO 17 High"], board());
        Assert.True(vm.PinsWritten);
    }

    [AvaloniaFact]
    public async Task Read_and_auto_read_show_what_the_pins_hold()
    {
        using var services = await TestProgram.Start();
        var vm = Open<GenericGpioVM>(services.AddParallelModule("GenericGpio", 1, 2, 3), out var view);
        vm.Number = 6;
        // The pins now hold 6 and the number is then reset, so the read below must bring 6 back
        // from the pins.
        vm.WriteParallel();
        vm.Number = 0;

        Press(view, "Чтение");
        Assert.Equal(6u, vm.Number);

        vm.Number = 3;
        vm.WriteParallel();
        vm.Number = 0;
        var offUiThread = false;
        // Records whether any property change is raised off the UI thread while auto read runs.
        vm.PropertyChanged += (_, _) => offUiThread |= !Dispatcher.UIThread.CheckAccess();
        vm.AutoReadRate = 20;
        vm.AutoRead = true;
        await Until(() => vm.Number == 3);
        vm.AutoRead = false;
        Assert.Equal(3u, vm.Number);
        Assert.False(offUiThread);
    }

    [AvaloniaFact]
    public async Task Settings_survive_save_and_restart_and_the_restored_number_drives_the_same_pins()
    {
        // Not wrapped in using; it is handed to Restart instead.
        var services = await TestProgram.Start();
        var vm = Open<GenericGpioVM>(services.AddParallelModule("GenericGpio", 1, 2, 3), out _);
        (vm.Number, vm.AutoWriteMaxRate, vm.AutoReadRate, vm.AutoWrite) = (1, 20, 300, true);

        using var again = await TestProgram.Restart(services);
        var board = TestProgram.WatchBoard();
        var restored = Open<GenericGpioVM>(again.GetRequiredService<ModulesContainer>().Modules[0], out _);

        Assert.Equal((1u, true, 20, 300), (restored.Number, restored.AutoWrite, restored.AutoWriteMaxRate, restored.AutoReadRate));
        Assert.Equal([false, false, true], restored.PinsState.Select(p => p.State));
        // Auto write was saved on, so the restored module writes its number 1 as soon as it is
        // opened, which is why the board is watched before Open.
        Assert.Equal(["GPIO 4 High", "GPIO 17 Low", "GPIO 18 Low"], board());
        Assert.True(restored.PinsWritten);
    }
}
