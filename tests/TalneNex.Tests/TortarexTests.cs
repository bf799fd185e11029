/*
 * Tests for the AD7124-8 module, run headless on the Avalonia UI thread. Each test starts a fresh
 * service provider from TestProgram, adds the module through AddModule and drives the view models
 * by executing their commands, calling Dispatcher.UIThread.RunJobs wherever queued UI work must
 * finish before views are inspected. TestProgram.WatchBoard is called right before the step under
 * test, so SpiFrames returns only the frames sent after that point. The last two tests skip the UI
 * and check the register packing of the models and the code-to-volts conversion of TortarexDevice.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;
using TalneNex.Dialogs;
using TalneNex.Services;
using TalneNex.Tortarex;
using TalneNex.Tortarex.Device;
using TalneNex.Tortarex.Models;
using TalneNex.Tortarex.ViewModels;
using TalneNex.Tortarex.Views;
using static TalneNex.Tests.TestProgram;

namespace TalneNex.Tests;

/// <summary>
/// The helpers are static and keep no state, so every test builds its own module, window and
/// provider.
/// </summary>
public class TortarexTests
{
    /// <summary>
    /// An AD7124-8 on SPI0 LE1 (GPIO 5) of the stand-in board, its screen shown in a window.
    /// </summary>
    private static (TortarexVM Vm, Window Window) AddModule(IServiceProvider services)
    {
        // The added module's Instance is cast to TortarexModule to reach both its Control, placed
        // in the window, and its Model, returned to the test.
        var module = (TortarexModule)services.AddSpiModule("AD7124-8").Instance!;
        var window = new Window { Content = module.Control };
        window.Show();
        // Running the queued jobs applies layout and bindings, so the visual tree can be searched
        // as soon as this returns.
        Dispatcher.UIThread.RunJobs();
        return (module.Model, window);
    }

    /// <summary>
    /// The test must start from the main screen, because Content must be a MainVM for the cast to
    /// work.
    /// </summary>
    private static ConfigVM OpenConfiguration(TortarexVM vm)
    {
        ((MainVM)vm.Content).OpenConfigurationCommand.Execute(null);
        // Executing the command replaces Content, so it is read again afterwards and cast to
        // ConfigVM.
        return (ConfigVM)vm.Content;
    }

    [AvaloniaFact]
    public async Task Added_module_shows_its_channel_table()
    {
        using var services = await TestProgram.Start();
        var (_, window) = AddModule(services);

        // Single also proves that exactly one MainView was built for the module.
        var view = window.GetVisualDescendants().OfType<MainView>().Single();
        var texts = view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToArray();
        Assert.IsType<MainVM>(view.DataContext);
        // AIN0 and DGND are the inputs of the channel the module starts with.
        Assert.Contains("AIN0", texts);
        Assert.Contains("DGND", texts);
        Assert.Contains("Включить", texts);
    }

    [AvaloniaFact]
    public async Task Configuration_opens_each_page_and_back_returns_to_the_channel_table()
    {
        using var services = await TestProgram.Start();
        var (vm, window) = AddModule(services);
        var config = OpenConfiguration(vm);

        (CommunityToolkit.Mvvm.Input.IRelayCommand Command, Type View)[] pages =
        [
            (config.SelectGeneralPageCommand, typeof(GeneralConfigPageView)),
            (config.SelectChannelsPageCommand, typeof(ChannelsConfigPageView)),
            (config.SelectConfigurationsPageCommand, typeof(ConfigurationsConfigPageView)),
            (config.SelectFiltersPageCommand, typeof(FiltersConfigPageView)),
            (config.SelectOffsetsPageCommand, typeof(OffsetsConfigPageView)),
            (config.SelectGainsPageCommand, typeof(GainsConfigPageView))
        ];
        foreach (var (command, view) in pages)
        {
            command.Execute(null);
            Dispatcher.UIThread.RunJobs();
            // Single shows that each page switch replaces the previous page view instead of adding
            // a second one.
            Assert.Single(window.GetVisualDescendants(), v => v.GetType() == view);
        }

        config.BackCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // Back swaps Content back to a MainVM, and the window again holds exactly one MainView.
        Assert.IsType<MainVM>(vm.Content);
        Assert.Single(window.GetVisualDescendants().OfType<MainView>());
    }

    [AvaloniaFact]
    public async Task General_page_shows_the_models_power_mode_and_the_id_read_over_spi()
    {
        using var services = await TestProgram.Start();
        var (vm, _) = AddModule(services);
        var config = OpenConfiguration(vm);
        config.SelectGeneralPageCommand.Execute(null);
        var page = (GeneralConfigPageVM)config.Content;
        var board = TestProgram.WatchBoard();

        // The selection is wrapped by EnumHelper.Get, and its Element holds the enum value.
        Assert.Equal(PowerModes.LowPower, page.PowerMode.Element);
        page.PowerMode = EnumHelper.Get(PowerModes.FullPower);
        page.GetIdCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        // Choosing a mode in the wrapper writes it through to GeneralAdcSettings.
        Assert.Equal(PowerModes.FullPower, page.GeneralAdcSettings.PowerMode);
        // The ID query sends exactly one SPI frame.
        Assert.Equal(["4500"], SpiFrames(board));
        // The read returns zero, which the message dialog shows in both decimal and hex as "Id: 0
        // (0x0)".
        Assert.Equal("Id: 0 (0x0)", Assert.IsType<MessageDialogViewModel>(services.GetRequiredService<TalneNex.ViewModels.MainWindowViewModel>().Overlay).Text);
    }

    [AvaloniaFact]
    public async Task Channels_page_adds_up_to_16_edits_in_the_editor_and_deletes_with_renumbering()
    {
        using var services = await TestProgram.Start();
        var (vm, _) = AddModule(services);
        var config = OpenConfiguration(vm);
        var channels = (ChannelsConfigPageVM)config.Content;

        channels.AddChannelCommand.Execute(null);
        var editor = Assert.IsType<ChannelConfigPageVM>(config.Content);
        editor.AinP = EnumHelper.Get(Ain.Ain5);
        config.BackCommand.Execute(null);
        Assert.Same(channels, config.Content);
        while (channels.AddChannelCommand.CanExecute(null)) channels.AddChannelCommand.Execute(null);
        // The module starts with one channel, so the edited one sits at index 1; the loop stops at
        // 16, and deleting index 0 moves the edited channel to the front.
        channels.DeleteChannelCommand.Execute(channels.Channels[0]);

        Assert.Equal(Ain.Ain5, channels.Channels[0].AinP);
        // After the deletion 15 channels remain, renumbered 0 to 14 with no gap.
        Assert.Equal(Enumerable.Range(0, 15), channels.Channels.Select(c => (int)c.Number));
    }

    [AvaloniaFact]
    public async Task Configurations_page_adds_up_to_8_edits_in_the_editor_and_deletes_with_renumbering()
    {
        using var services = await TestProgram.Start();
        var (vm, _) = AddModule(services);
        var config = OpenConfiguration(vm);
        config.SelectConfigurationsPageCommand.Execute(null);
        var configurations = (ConfigurationsConfigPageVM)config.Content;

        configurations.AddConfigurationCommand.Execute(null);
        Assert.IsType<ConfigurationConfigPageVM>(config.Content).Pga = EnumHelper.Get(Pga.Pga64);
        while (configurations.AddConfigurationCommand.CanExecute(null)) configurations.AddConfigurationCommand.Execute(null);
        // As with channels, one configuration exists at the start; the list fills to 8, and
        // deleting the first leaves the edited one at index 0.
        configurations.DeleteConfigurationCommand.Execute(configurations.Configurations[0]);

        Assert.Equal(Pga.Pga64, configurations.Configurations[0].Pga);
        // Seven remain, numbered 0 to 6.
        Assert.Equal(Enumerable.Range(0, 7), configurations.Configurations.Select(c => (int)c.Number));
    }

    [AvaloniaFact]
    public async Task Filters_page_adds_up_to_8_edits_in_the_editor_and_deletes_with_renumbering()
    {
        using var services = await TestProgram.Start();
        var (vm, _) = AddModule(services);
        var config = OpenConfiguration(vm);
        config.SelectFiltersPageCommand.Execute(null);
        var filters = (FiltersConfigPageVM)config.Content;

        filters.AddFilterCommand.Execute(null);
        Assert.IsType<FilterConfigPageVM>(config.Content).FilterType = EnumHelper.Get(FilterTypes.Sinc3Filter);
        while (filters.AddFilterCommand.CanExecute(null)) filters.AddFilterCommand.Execute(null);
        // The filter edited in the editor moves from index 1 to index 0 when the first filter is
        // deleted.
        filters.DeleteFilterCommand.Execute(filters.Filters[0]);

        Assert.Equal(FilterTypes.Sinc3Filter, filters.Filters[0].FilterType);
        Assert.Equal(Enumerable.Range(0, 7), filters.Filters.Select(f => (int)f.Number));
    }

    [AvaloniaFact]
    public async Task Offsets_page_adds_up_to_8_and_deletes_with_renumbering()
    {
        using var services = await TestProgram.Start();
        var (vm, _) = AddModule(services);
        var config = OpenConfiguration(vm);
        config.SelectOffsetsPageCommand.Execute(null);
        var offsets = (OffsetsConfigPageVM)config.Content;

        while (offsets.AddOffsetCommand.CanExecute(null)) offsets.AddOffsetCommand.Execute(null);
        // The value is set at index 2 so that, once index 1 is deleted, the test can see the item
        // shift down one place.
        offsets.Offsets[2].Value = 0x123456;
        offsets.DeleteOffsetCommand.Execute(offsets.Offsets[1]);

        // The moved item keeps its value, which is now at index 1, while the numbers are
        // reassigned 0 to 6.
        Assert.Equal(0x123456u, offsets.Offsets[1].Value);
        Assert.Equal(Enumerable.Range(0, 7), offsets.Offsets.Select(o => (int)o.Number));
    }

    [AvaloniaFact]
    public async Task Gains_page_toggles_a_gain_and_loads_the_chips_gains_after_a_reset()
    {
        using var services = await TestProgram.Start();
        var (vm, _) = AddModule(services);
        var config = OpenConfiguration(vm);
        config.SelectGainsPageCommand.Execute(null);
        var gains = (GainsConfigPageVM)config.Content;
        var board = TestProgram.WatchBoard();

        gains.SwitchGainModeCommand.Execute(gains.Gains[2]);
        // The first toggle gives the undefined gain the value 0x500000, and the second toggle
        // makes it undefined again.
        Assert.Equal(0x500000u, gains.Gains[2].Value);
        gains.SwitchGainModeCommand.Execute(gains.Gains[2]);
        Assert.True(gains.Gains[2].IsUndefined);
        // Loading defaults sends a reset frame first, then one read for each of the eight gains.
        gains.GetDefaultsCommand.Execute(null);

        // The stand-in reads back the zeros clocked out after each GAIN_n read command.
        Assert.Equal(["FFFFFFFFFFFFFFFF", "71000000", "72000000", "73000000", "74000000", "75000000", "76000000", "77000000", "78000000"], SpiFrames(board));
        // Every gain takes the value read back, which is zero here.
        Assert.All(gains.Gains, g => Assert.Equal(0u, g.Value));
    }

    [AvaloniaFact]
    public async Task Power_on_writes_the_registers_in_order_shows_values_and_power_off_stops_and_resets()
    {
        using var services = await TestProgram.Start();
        var (vm, _) = AddModule(services);
        var main = (MainVM)vm.Content;
        var config = OpenConfiguration(vm);
        config.SelectGainsPageCommand.Execute(null);
        ((GainsConfigPageVM)config.Content).SwitchGainModeCommand.Execute(((GainsConfigPageVM)config.Content).Gains[3]);
        config.BackCommand.Execute(null);
        var board = TestProgram.WatchBoard();

        main.TogglePowerCommand.Execute(null);
        // A nonzero value on the first channel shows that continuous conversion has delivered
        // data.
        await Until(() => main.Channels[0].Value != 0);
        main.TogglePowerCommand.Execute(null);
        // The second toggle stops conversion, and the test waits until IsEnabled becomes false.
        await Until(() => !main.IsEnabled);

        // Reset, ADC_CONTROL standby (DATA_STATUS, low power), CHANNEL_0 (enabled, AIN0-DGND, setup 0),
        // CONFIG_0, FILTER_0, OFFSET_0 at their reset values, GAIN_3, ADC_CONTROL continuous, STATUS, DATA.
        var spi = SpiFrames(board);
        // Only the first ten frames are fixed, because the number of continuous STATUS/DATA reads
        // depends on timing.
        Assert.Equal(["FFFFFFFFFFFFFFFF", "010408", "098013", "190860", "21060180", "29800000", "34500000", "010400", "4000", "4200000000"], spi[..10]);
        // Power off ends with a reset, found ninth from the end, so eight more frames follow it.
        Assert.Equal("FFFFFFFFFFFFFFFF", spi[^9]);
        // Code 0 of a bipolar setup with REFIN1 (taken as 2.5 V) and gain 1.
        Assert.Equal(-2.5, main.Channels[0].Value);
    }

    [AvaloniaFact]
    public async Task Settings_survive_save_and_restart_and_export_and_import()
    {
        // The first provider is passed to Restart, so the channel edits must come back from saved
        // settings.
        var services = await TestProgram.Start();
        var (vm, _) = AddModule(services);
        var channel = ((MainVM)vm.Content).Channels[0];
        channel.AinP = Ain.Ain7;
        channel.Setup = 3;

        using var again = await TestProgram.Restart(services);
        var container = again.GetRequiredService<ModulesContainer>();
        // The export of the restarted container is imported into a third, separate provider, which
        // gives a second route for restoring the settings.
        var json = container.ExportModules(container.Modules).GetRawText();
        using var third = await TestProgram.Start();
        var imported = third.GetRequiredService<ModulesContainer>().ImportModules(json, out var errors);

        Assert.Empty(errors);
        foreach (var module in new[] { container.Modules[0], imported.Single() })
        {
            var restored = ((MainVM)((TortarexModule)module.Instance!).Model.Content).Channels.Single();
            // Both the restarted module and the imported module must show the edited input and
            // setup.
            Assert.Equal((Ain.Ain7, (byte)3), (restored.AinP, restored.Setup));
        }
    }

    /// <summary>
    /// A plain Fact is enough here, since the models are packed without any UI.
    /// </summary>
    [Fact]
    public void Registers_pack_their_fields_as_the_chips_register_map()
    {
        // The models' defaults are the chip's reset values.
        Assert.Equal(0x0001u, new Channel(1).ToRegister().Register);
        Assert.Equal(0x0860u, new Tortarex.Models.Configuration(0).ToRegister().Register);
        Assert.Equal(0x060180u, new Filter(0).ToRegister().Register);
        Assert.Equal(0x800000u, new Offset(0).ToRegister().Register);

        // Changing several fields together checks that each lands in its own bits of the packed
        // register.
        Assert.Equal(0xD093u, new Channel(3) { Enable = true, Setup = 5, AinP = Ain.Ain4, AinM = Ain.Dgnd }.ToRegister().Register);
        Assert.Equal(0x0797u, new Tortarex.Models.Configuration(0)
        {
            Bipolar = false, Burnout = BurnoutCurrent.Burnout4uA, RefBufp = true, RefBufm = true, AinBufp = false,
            AinBufm = false, RefSel = RefSel.InternalRef, Pga = Pga.Pga128
        }.ToRegister().Register);
        Assert.Equal(0xFB07FFu, new Filter(0)
        {
            FilterType = FilterTypes.PostFilter, Rej60 = true, PostFilter = PostFilterTypes.Db86PostFilter, SingleCycle = true, Fs = 2047
        }.ToRegister().Register);
    }

    /// <summary>
    /// In these cases, code 0 of a bipolar setup gives minus the reference divided by the gain,
    /// while a unipolar setup gives 0.0; ADC_CONTROL differs only when the internal reference is
    /// selected.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(true, Pga.Pga1, RefSel.RefIn2, -2.5, "010400")]
    [InlineData(true, Pga.Pga8, RefSel.Avdd, -0.4125, "010400")]
    [InlineData(false, Pga.Pga1, RefSel.InternalRef, 0.0, "010500")]
    public async Task Codes_turn_into_volts_by_the_channels_setup_and_the_internal_reference_is_enabled_when_used(
        bool bipolar, Pga pga, RefSel refSel, double volts, string adcControl)
    {
        using var services = await TestProgram.Start();
        // The device is built directly on the first SPI bus and its first LE, with an empty
        // callback, so no module or view model is involved.
        var bus = services.GetRequiredService<IAvailableDevices>().Spi[0];
        using var spi = services.GetRequiredService<SpiDeviceFactory>().CreateInstance(new Core.SpiDeviceOptions(bus, bus.Le[0]),
            _ => { }, services.GetRequiredService<ISerialPortService>());
        var device = new TortarexDevice(spi);
        device.Initialize(PowerModes.LowPower);
        // Channel 0 uses setup 2, so the conversion must read configuration 2, which is set on the
        // next line.
        device.SetChannel(0, new Channel(0) { Enable = true, Setup = 2 }.ToRegister());
        device.SetConfiguration(2, new Tortarex.Models.Configuration(2) { Bipolar = bipolar, Pga = pga, RefSel = refSel }.ToRegister());
        // Watching starts after setup, so frame 0 is the ADC_CONTROL write made when continuous
        // reading begins.
        var board = TestProgram.WatchBoard();

        // First takes one sample from the enumeration.
        var (code, value, status) = device.GetContinuousData(CancellationToken.None).First();

        // The sample holds code 0, the converted volts and ActiveChannel 0 from the status byte.
        Assert.Equal((0u, volts, (byte)0), (code, value, status.ActiveChannel));
        Assert.Equal(adcControl, SpiFrames(board)[0]);
    }
}
