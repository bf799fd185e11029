/*
 * Tests three screens built on the same 48-bit PL1U control word, each picked by module Id. The
 * plain screen is checked directly. The block screen adds a numpad and frequency readouts. The Mw
 * screen derives the input divider from a target output frequency. Each is checked for writing the
 * word, writing on change, keeping fields in step, and restoring after restart. The word is six
 * bytes sent most significant byte first, and the last test packs a fully populated DeviceState to
 * fix the bit position of every field.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core.Controls;
using TalneNex.Core.Utils;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.Models;
using TalneNex.PL1U.ViewModels;
using TalneNex.Services;
using static TalneNex.Tests.TestProgram;

namespace TalneNex.Tests;

public class PL1UTests
{
    /// <summary>
    /// Each Id opens a different screen over the same device word.
    /// </summary>
    private const string Pl1u = "PS-К1324ПЛ1У-0805", BlockUi = "PS-К1324ПЛ1У-0805-BlockUi", Mw = "MW-SYNT01-0908";

    /// <summary>
    /// After a restart the view-model is reached only through the restored module's control, so it
    /// is taken from its DataContext.
    /// </summary>
    private static T Reopened<T>(ServiceProvider services) =>
        (T)services.GetRequiredService<ModulesContainer>().Modules[0].Instance!.Control.DataContext!;

    [AvaloniaFact]
    public async Task Pl1u_write_sends_the_control_word_of_the_screen_fields()
    {
        using var services = await TestProgram.Start();
        var vm = Open<MainVM>(services.AddSpiModule(Pl1u, bus: 1, le: 2), out var view);
        var board = TestProgram.WatchBoard();

        var boxes = view.GetVisualDescendants().OfType<NumberBox>().ToArray();
        boxes[1].Value = 1;
        boxes[2].Value = 2;
        vm.WriteCommand.Execute(null);

        Assert.Equal((1, 2), (vm.DeviceState.ReferenceDividerDivisionFactor, vm.DeviceState.InputFrequencyDivisionFactor));
        // Bus 1 and LE 2 appear as SPI 1 and GPIO 26. Dividers 1 and 2 from the second and third
        // boxes change the starting word 3FE3E865F00C into 3FE00203F00C.
        Assert.Equal(["GPIO 26 Low", "SPI 1 write 3FE00203F00C", "GPIO 26 High"], board());
    }

    [AvaloniaFact]
    public async Task Pl1u_auto_write_sends_the_word_when_a_field_changes()
    {
        using var services = await TestProgram.Start();
        var vm = Open<MainVM>(services.AddSpiModule(Pl1u), out _);

        vm.AutoWrite = true;
        await Settle();
        // The log starts after auto write has been switched on and has settled, so only the write
        // caused by the field change is seen.
        var board = TestProgram.WatchBoard();
        vm.DeviceState.ChipMode = true;
        await Settle();

        // ChipMode is the top bit of the word, so 3F becomes BF.
        Assert.Equal(["GPIO 5 Low", "SPI 0 write BFE3E865F00C", "GPIO 5 High"], board());
    }

    [AvaloniaFact]
    public async Task Pl1u_output_current_picker_and_the_six_pfd_flags_stay_in_step()
    {
        using var services = await TestProgram.Start();
        var vm = Open<MainVM>(services.AddSpiModule(Pl1u), out _);
        var state = vm.DeviceState;

        vm.OutputCurrentOfCurrentSwitch = EnumHelper.Get(OutputCurrentOfCurrentSwitch.Io3V2);
        // Io3V2 corresponds to this pattern of the six flags.
        Assert.Equal((true, true, false, true, false, false),
            (state.Pfd1En, state.Pfd2En, state.Pfd3En, state.Pfd1C0, state.Pfd2C0, state.Pfd3C0));

        state.Pfd2En = false;
        // Clearing one flag moves the picker to the entry matching the new pattern.
        Assert.Equal(OutputCurrentOfCurrentSwitch.Io2V2, vm.OutputCurrentOfCurrentSwitch!.Element);
        state.Pfd3C0 = true;
        // A flag pattern that matches no entry leaves the picker empty.
        Assert.Null(vm.OutputCurrentOfCurrentSwitch);
    }

    [AvaloniaFact]
    public async Task Pl1u_fields_survive_save_and_restart()
    {
        using var services = await TestProgram.Start();
        var vm = Open<MainVM>(services.AddSpiModule(Pl1u), out _);
        vm.DeviceState.CaptureDetectorDividerDivisionFactor = 17;
        vm.PreDividerFrequencyOperatingMode = EnumHelper.Get(PreDividerFrequencyOperatingMode.Above2000MHz);

        using var again = await TestProgram.Restart(services);
        var restored = Reopened<MainVM>(again);

        // Comparing the packed words checks every field at once.
        Assert.Equal(vm.DeviceState.ToRegister().Register, restored.DeviceState.ToRegister().Register);
        Assert.Equal(PreDividerFrequencyOperatingMode.Above2000MHz, restored.PreDividerFrequencyOperatingMode.Element);
    }

    [AvaloniaFact]
    public async Task BlockUi_labelled_boxes_take_the_numpad_and_the_frequencies_follow()
    {
        using var services = await TestProgram.Start();
        var vm = Open<BlockUiMainVM>(services.AddSpiModule(BlockUi), out var view);
        var keys = view.GetVisualDescendants().OfType<Numpad>().Single().GetVisualDescendants().OfType<Button>().ToArray();
        var boxes = view.GetVisualDescendants().OfType<NumberBox>().ToArray();

        void Enter(NumberBox box, string digits)
        {
            box.GetVisualDescendants().OfType<TextBox>().Single().Focus();
            // C clears the box, the digits follow, and ↵ enters the value. Each key is pressed by
            // raising its click event.
            foreach (var key in "C" + digits + "↵")
                keys.Single(k => (string)k.Content! == key.ToString()).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        Enter(boxes[0], "50");
        Enter(boxes[1], "4");
        Enter(boxes[2], "8");

        // The comparison frequency is the frequency over the reference divider, 50 / 4 = 12.5. The
        // output is that times the input divider, 12.5 × 8 = 100.
        Assert.Equal((50d, 4, 8), (vm.Frequency, vm.DeviceState.ReferenceDividerDivisionFactor, vm.DeviceState.InputFrequencyDivisionFactor));
        Assert.Equal((12.5, 100d), (vm.ComparisonFrequency, vm.OutputFrequency));
        // Every label on the block diagram canvas has been laid out with a height.
        Assert.All(view.GetVisualDescendants().OfType<RelativeCanvas>().Single().Children.OfType<TextBlock>(),
            label => Assert.True(label.Bounds.Height > 0));
    }

    [AvaloniaFact]
    public async Task BlockUi_write_and_auto_write_send_the_control_word()
    {
        using var services = await TestProgram.Start();
        var vm = Open<BlockUiMainVM>(services.AddSpiModule(BlockUi), out _);
        var board = TestProgram.WatchBoard();

        vm.WriteCommand.Execute(null);
        vm.AutoWrite = true;
        await Settle();
        vm.DeviceState.ReferenceDividerDivisionFactor = 1;
        vm.DeviceState.InputFrequencyDivisionFactor = 2;
        await Settle();

        // The first frame comes from Write and the second from switching auto write on. The two
        // divider changes made before Settle yield a single frame.
        Assert.Equal(["SPI 0 write 3FE3E865F00C", "SPI 0 write 3FE3E865F00C", "SPI 0 write 3FE00203F00C"],
            board().Where(e => e.StartsWith("SPI")));
    }

    [AvaloniaFact]
    public async Task BlockUi_frequency_and_dividers_survive_save_and_restart()
    {
        using var services = await TestProgram.Start();
        var vm = Open<BlockUiMainVM>(services.AddSpiModule(BlockUi), out _);
        vm.Frequency = 40;
        vm.DeviceState.ReferenceDividerDivisionFactor = 8;
        vm.DeviceState.InputFrequencyDivisionFactor = 300;

        using var again = await TestProgram.Restart(services);
        var restored = Reopened<BlockUiMainVM>(again);

        Assert.Equal((40d, 8, 300), (restored.Frequency, restored.DeviceState.ReferenceDividerDivisionFactor, restored.DeviceState.InputFrequencyDivisionFactor));
    }

    [AvaloniaFact]
    public async Task Mw_setting_the_output_frequency_sets_the_divider_and_the_pre_divider_mode()
    {
        using var services = await TestProgram.Start();
        var vm = Open<MW_SYNT01_0908_MainVM>(services.AddSpiModule(Mw), out _);

        vm.Frequency = 100;
        vm.DeviceState.ReferenceDividerDivisionFactor = 10;
        vm.OutputFrequencyGoal = 1010;
        // The comparison frequency is 100 / 10 = 10, and the divider is 1010 / 10 = 101.
        Assert.Equal((10d, 1010d, 101), (vm.ComparisonFrequency, vm.OutputFrequency, vm.DeviceState.InputFrequencyDivisionFactor));
        Assert.Equal(PreDividerFrequencyOperatingMode.Under2000MHz, vm.PreDividerFrequencyOperatingMode.Element);

        vm.OutputFrequencyGoal = 1009;
        // 1009 / 10 = 100.9 becomes a divider of 100, so the output is 1000 and the pre-divider
        // mode drops to the lower range.
        Assert.Equal((1000d, PreDividerFrequencyOperatingMode.Under1000MHz), (vm.OutputFrequency, vm.DeviceState.PreDividerFrequencyOperatingMode));
        await Settle();
    }

    [AvaloniaFact]
    public async Task Mw_writes_on_change_from_the_start_and_on_write()
    {
        using var services = await TestProgram.Start();
        var vm = Open<MW_SYNT01_0908_MainVM>(services.AddSpiModule(Mw), out _);
        var board = TestProgram.WatchBoard();

        vm.DeviceState.MultiplexerEnable = true;
        await Settle();
        vm.AutoWrite = false;
        vm.DeviceState.MultiplexerEnable = false;
        await Settle();
        vm.WriteCommand.Execute(null);

        // Auto write is on from the start, so the first change is written without enabling it. The
        // second change is not written, and Write then sends the current word. The two words
        // differ only in 0x08 of the last byte, which is MultiplexerEnable.
        Assert.Equal(["SPI 0 write 1FE1F4640448", "SPI 0 write 1FE1F4640440"], board().Where(e => e.StartsWith("SPI")));
    }

    [AvaloniaFact]
    public async Task Mw_settings_survive_save_and_restart()
    {
        using var services = await TestProgram.Start();
        var vm = Open<MW_SYNT01_0908_MainVM>(services.AddSpiModule(Mw), out _);
        vm.Frequency = 50;
        vm.OutputFrequencyGoal = 1200;
        vm.OutputMultiplexerOperatingMode = EnumHelper.Get(OutputMultiplexerOperatingMode.Dld);

        using var again = await TestProgram.Restart(services);
        var restored = Reopened<MW_SYNT01_0908_MainVM>(again);

        // The output frequency is derived again after restore and equals the saved target.
        Assert.Equal((50d, 1200d, 1200d), (restored.Frequency, restored.OutputFrequencyGoal, restored.OutputFrequency));
        Assert.Equal(vm.DeviceState.ToRegister().Register, restored.DeviceState.ToRegister().Register);
        Assert.Equal(OutputMultiplexerOperatingMode.Dld, restored.OutputMultiplexerOperatingMode.Element);
    }

    [Fact]
    public void Control_word_packs_each_field_at_its_bits_msb_first_in_six_bytes()
    {
        var state = new DeviceState
        {
            OutputMultiplexerOperatingMode = OutputMultiplexerOperatingMode.Dld, MultiplexerEnable = false,
            CaptureDetectorDividerDivisionFactor = 31, CaptureDetectorOperatingMode = true, CurrentSettingModeOfTheCurrentSwitch = true,
            Cp3Cs = true, Cp2Cm = false, Cp2Cs = true, Cp1Cs0 = false, Cp1Cs1 = true,
            ReferenceDividerDivisionFactor = 64, InputFrequencyDivisionFactor = 8191,
            OutputCurrentOfCurrentSwitch = OutputCurrentOfCurrentSwitch.Io4V3,
            FpdAndCurrentSwitchesOperatingMode = FpdAndCurrentSwitchesOperatingMode.IncomingCurrent,
            PreDividerFrequencyOperatingMode = PreDividerFrequencyOperatingMode.Above2000MHz, ChipMode = true,
        };

        var register = state.ToRegister();

        // Each field lands at its own bits, most significant byte first across the six bytes.
        Assert.Equal("ED7FFF015FE7", Convert.ToHexString(register.GetBytes()));
        // 64 does not fit the reference divider field and reads back as 0.
        Assert.Equal(0, register.ReferenceDividerDivisionFactor);
        // FromRegister turns the packed flags back into the Io4V3 current.
        Assert.Equal(OutputCurrentOfCurrentSwitch.Io4V3, DeviceState.FromRegister(register).OutputCurrentOfCurrentSwitch);
    }
}
