/*
 * Covers the K1324PM1U module on six parallel pins: its number from 0 to 63 and the transfer
 * coefficient derived from it, explicit and automatic writes, and settings kept across a restart.
 * The expected logs show the first configured pin, GPIO 4, taking bit 0, while PinsState lists the
 * most significant bit first.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.K1324PM1U;
using TalneNex.Services;
using static TalneNex.Tests.TestProgram;

namespace TalneNex.Tests;

public class K1324PM1UTests
{
    private const string Id = " PS-К1324ПМ1У-0605";

    [AvaloniaFact]
    public async Task Attenuation_set_by_number_or_pins_gives_k_in_db_and_a_number_above_63_is_clamped()
    {
        using var services = await TestProgram.Start();
        var vm = Open<K1324PM1UVM>(services.AddParallelModule(Id, 1, 2, 3, 4, 5, 6), out _);

        vm.Number = 100;
        // 63 is the six-pin maximum, and the coefficient falls by 0.25 per step: 63 × -0.25 =
        // -15.75.
        Assert.Equal((63u, -15.75), (vm.Number, vm.TransferCoefficient));
        vm.Number = 6;
        Assert.Equal([false, false, false, true, true, false], vm.PinsState.Select(p => p.State));
        vm.PinsState[0].State = true;
        // Ticking the top pin adds 32 to 6, giving 38 and 38 × -0.25 = -9.5.
        Assert.Equal((38u, -9.5), (vm.Number, vm.TransferCoefficient));
    }

    [AvaloniaFact]
    public async Task Write_and_auto_write_drive_the_six_pins()
    {
        using var services = await TestProgram.Start();
        var vm = Open<K1324PM1UVM>(services.AddParallelModule(Id, 1, 2, 3, 4, 5, 6), out var view);
        vm.Number = 6;
        var board = TestProgram.WatchBoard();

        Press(view, "Запись");
        Assert.Equal(["GPIO 4 Low", "GPIO 17 High", "GPIO 18 High", "GPIO 22 Low", "GPIO 23 Low", "GPIO 24 Low"], board());
        Assert.True(vm.PinsWritten);

        vm.AutoWriteMaxRate = 300;
        vm.AutoWrite = true;
        vm.Number = 32;
        // The first six entries come from the press. Enabling auto write writes 6 again at once,
        // and 32 follows after the interval, which makes eighteen entries in all.
        await Until(() => board().Length == 18);
        // 32 sets only the top bit, which goes to the last pin, GPIO 24.
        Assert.Equal(["GPIO 4 Low", "GPIO 17 Low", "GPIO 18 Low", "GPIO 22 Low", "GPIO 23 Low", "GPIO 24 High"], board()[12..]);
        Assert.True(vm.PinsWritten);
    }

    [AvaloniaFact]
    public async Task Settings_survive_save_and_restart_and_the_restored_number_drives_the_same_pins()
    {
        var services = await TestProgram.Start();
        var vm = Open<K1324PM1UVM>(services.AddParallelModule(Id, 1, 2, 3, 4, 5, 6), out _);
        (vm.Number, vm.AutoWriteMaxRate, vm.AutoWrite) = (1, 40, true);

        using var again = await TestProgram.Restart(services);
        var board = TestProgram.WatchBoard();
        var restored = Open<K1324PM1UVM>(again.GetRequiredService<ModulesContainer>().Modules[0], out _);

        Assert.Equal((1u, -0.25, true, 40), (restored.Number, restored.TransferCoefficient, restored.AutoWrite, restored.AutoWriteMaxRate));
        Assert.Equal([false, false, false, false, false, true], restored.PinsState.Select(p => p.State));
        // Auto write was saved on, so opening the restored module writes 1 at once and only GPIO 4
        // is High.
        Assert.Equal(["GPIO 4 High", "GPIO 17 Low", "GPIO 18 Low", "GPIO 22 Low", "GPIO 23 Low", "GPIO 24 Low"], board());
        Assert.True(restored.PinsWritten);
    }
}
