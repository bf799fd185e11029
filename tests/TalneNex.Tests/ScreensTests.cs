/*
 * Drives the program's screens through their view models and the navigation messages in a headless
 * program. It checks where each command leads and how modules claim and free the SPI, GPIO and I2C
 * resources they use. Start keeps the provider and the main window view model in fields that the
 * helpers read, so every test calls it first. Page and Overlay assert what the window currently
 * shows. An I2C module kind and a file picker built on DispatchProxy cover what the installed
 * plug-ins and the platform dialogs do not.
 */
using System.Reflection;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Devices;
using TalneNex.Core.Services;
using TalneNex.Dialogs;
using TalneNex.Services;
using TalneNex.ViewModels;
using TalneNex.ViewModels.Actions;
using TalneNex.ViewModels.ModuleConfiguration;
using TalneNex.ViewModels.NewModuleConfiguration;
using TalneNex.Views;
using static TalneNex.Tests.TestProgram;

namespace TalneNex.Tests;

/// <summary>
/// The program's screens, driven through their view models and the navigation messages as the
/// views drive them.
/// </summary>
public class ScreensTests
{
    private ServiceProvider _services = null!;
    private MainWindowViewModel _window = null!;

    /// <summary>
    /// Stores the provider and window view model for the helpers. The returned provider is the one
    /// each test disposes with using.
    /// </summary>
    private async Task<ServiceProvider> Start(string? configurationJson = null)
    {
        _services = await TestProgram.Start(configurationJson);
        _window = _services.GetRequiredService<MainWindowViewModel>();
        return _services;
    }

    private T Page<T>() => Assert.IsType<T>(_window.CurrentPage);
    /// <summary>
    /// Runs pending dispatcher jobs first, so an overlay set by queued UI-thread work is in place
    /// before the type check.
    /// </summary>
    private T Overlay<T>() { Run(); return Assert.IsType<T>(_window.Overlay); }
    private static void Run() => Dispatcher.UIThread.RunJobs();

    /// <summary>
    /// Uses the process-wide default messenger, so every program started in this process that
    /// registered for the message receives it.
    /// </summary>
    private static void Send<T>(T message) where T : class => WeakReferenceMessenger.Default.Send(message);
    private ModulesContainer Container => _services.GetRequiredService<ModulesContainer>();
    private IAvailableDevices Devices => _services.GetRequiredService<IAvailableDevices>();

    [AvaloniaFact]
    public async Task Modules_page_saves_with_a_message_and_opens_the_list_editor()
    {
        using var services = await Start();
        services.AddParallelModule("GenericGpio", 1);
        var page = Page<ModulesViewModel>();

        // Saving writes the module list into the configuration service and shows a message dialog.
        // The test closes the dialog and waits for it to go before navigating on.
        page.SaveCommand.Execute(null);

        Assert.Equal("GenericGpio", services.GetRequiredService<ApplicationConfigurationService>().Configuration.Modules.Single().Id);
        var message = Overlay<MessageDialogViewModel>();
        Assert.Equal("Настройки и модули сохранены", message.Text);
        message.CloseCommand.Execute(null);
        await Until(() => _window.Overlay is null);
        page.ConfigurationCommand.Execute(null);
        Page<ModulesEditViewModel>();
    }

    [AvaloniaFact]
    public async Task Modules_list_editor_opens_the_module_its_info_and_the_other_pages()
    {
        using var services = await Start();
        var module = services.AddSpiModule("");
        Send(MainViewChangeMessage.ModulesEdit);
        var edit = Page<ModulesEditViewModel>();

        // Each command switches either the page or the overlay, and the page or dialog it opens
        // shows the module passed in.
        edit.EditModuleCommand.Execute(module);
        Assert.Same(module, Page<SpiModuleConfigurationViewModel>().Module);
        edit.OpenModuleInfoCommand.Execute(module);
        Assert.Same(module, Overlay<ModuleInfoDialogViewModel>().Module);
        edit.AddModuleCommand.Execute(null);
        Page<ModuleAddViewModel>();
        edit.ActionsCommand.Execute(null);
        Page<SelectActionViewModel>();
        edit.BackCommand.Execute(null);
        Page<ModulesViewModel>();
    }

    [AvaloniaFact]
    public async Task Adding_a_module_of_each_interface_claims_its_resources_and_lists_it()
    {
        using var services = await Start();
        Send(MainViewChangeMessage.ModuleAdd);
        var add = Page<ModuleAddViewModel>();

        // Picking a kind opens the new-module page for its interface. The I2C kind is reached
        // through an AddModuleMessage instead, since no plug-in offers it.
        add.SelectModuleCommand.Execute(add.AvailableModules.Single(m => m.Id == "GenericGpio"));
        var parallel = Page<NewParallelModuleConfigurationViewModel>();
        // A parallel module is not valid until at least one pin is selected. Adding it returns to
        // the list editor and records the module on the pin.
        Assert.False(parallel.IsValid);
        parallel.SelectedPins.Add(Devices.Gpio[0]);
        Assert.True(parallel.IsValid);
        parallel.AddCommand.Execute(null);
        Page<ModulesEditViewModel>();
        var gpio = Container.Modules.Single();
        Assert.Equal([gpio], Devices.Gpio[0].UsedBy);

        add.SelectModuleCommand.Execute(add.AvailableModules.Single(m => m.Id == ""));
        var spi = Page<NewSpiModuleConfigurationViewModel>();
        // Choosing a bus also picks that bus's first LE pin, which the new module then claims.
        spi.SpiBus = Devices.Spi[1];
        Assert.Same(Devices.Spi[1].Le[0], spi.SpiLePin);
        spi.AddCommand.Execute(null);
        Assert.Equal([Container.Modules[1]], Devices.Spi[1].Le[0].UsedBy);

        Send(new AddModuleMessage(I2cChip.Info));
        var i2c = Page<NewI2cModuleConfigurationViewModel>();
        // Address 128 leaves the form invalid, while 0x50 is accepted. The new module is then
        // listed under that address both on the bus and on the page.
        i2c.I2cAddress = 128;
        Assert.False(i2c.IsFormValid);
        i2c.I2cAddress = 0x50;
        i2c.AddCommand.Execute(null);
        Assert.Equal(3, Container.Modules.Count);
        Assert.Equal([Container.Modules[2]], Devices.I2c[0].UsedAddresses[0x50]);
        Assert.Equal([Container.Modules[2]], i2c.AddressUsedByModules);
    }

    [AvaloniaFact]
    public async Task A_kind_with_a_fixed_pin_count_keeps_only_that_many_pins_picked()
    {
        using var services = await Start();
        // Finds the only available kind that needs exactly six parallel pins, then gives its page
        // a multi-select model over the pin list.
        Send(new AddModuleMessage(Container.AvailableModules.Single(m => m.ParallelPins == 6)));
        var page = Page<NewParallelModuleConfigurationViewModel>();
        var selection = new SelectionModel<ParallelPin>(page.ParallelPins) { SingleSelect = false };
        page.SelectedPinsModel = selection;

        // Indices 0 to 6 are selected, seven in all. Only 0 to 5 stay, so the selection past the
        // kind's count is refused rather than an earlier one being dropped.
        for (var i = 0; i <= 6; i++) selection.Select(i);

        Assert.Equal(6, selection.Count);
        Assert.Equal(Enumerable.Range(0, 6), selection.SelectedIndexes);
    }

    [AvaloniaFact]
    public async Task Saving_device_options_moves_the_module_frees_the_old_claims_and_keeps_its_data()
    {
        using var services = await Start();
        var spi = _services.AddSpiModule("");
        var gpio = _services.AddParallelModule("GenericGpio", 1, 2);
        // The I2C module is set up by hand: created, its options claimed, then listed. It is then
        // given data that should outlive the option change below.
        var i2c = Container.CreateModule(I2cChip.Info, new I2cDeviceOptions(Devices.I2c[0], 0x50));
        Container.AddModuleDeviceOptionsToUsed(i2c);
        Container.Modules.Add(i2c);
        i2c.Instance!.LoadData(TestProgram.Json("""{"x":1}"""));

        Send(new EditModuleMessage(spi));
        var spiPage = Page<SpiModuleConfigurationViewModel>();
        // Moves the SPI module from bus 0 to bus 1.
        spiPage.SpiBus = Devices.Spi[1];
        spiPage.SaveCommand.Execute(null);
        Send(new EditModuleMessage(gpio));
        var gpioPage = Page<ParallelModuleConfigurationViewModel>();
        // Swaps Gpio[0] for Gpio[7], while Gpio[1] stays selected.
        gpioPage.SelectedPins.Remove(Devices.Gpio[0]);
        gpioPage.SelectedPins.Add(Devices.Gpio[7]);
        gpioPage.SaveCommand.Execute(null);
        Send(new EditModuleMessage(i2c));
        var i2cPage = Page<I2cModuleConfigurationViewModel>();
        i2cPage.I2cAddress = 0x51;
        i2cPage.SaveCommand.Execute(null);

        // The last save returns to the list editor.
        Page<ModulesEditViewModel>();
        Assert.Empty(Devices.Spi[0].Le[0].UsedBy);
        Assert.Equal([spi], Devices.Spi[1].Le[0].UsedBy);
        Assert.Empty(Devices.Gpio[0].UsedBy);
        Assert.Equal([gpio], Devices.Gpio[1].UsedBy);
        Assert.Equal([gpio], Devices.Gpio[7].UsedBy);
        Assert.Empty(Devices.I2c[0].UsedAddresses[0x50]);
        Assert.Equal([i2c], Devices.I2c[0].UsedAddresses[0x51]);
        Assert.Equal(0x51u, ((I2cDeviceOptions)i2c.DeviceOptions).I2cAddress);
        // The instance still returns the data it was given, so changing the device options kept
        // the module's data.
        Assert.Equal("""{"x":1}""", i2c.Instance!.SaveData()!.Value.GetRawText());
    }

    [AvaloniaFact]
    public async Task Module_info_dialog_colours_disables_enables_and_deletes_the_module()
    {
        using var services = await Start();
        var module = _services.AddParallelModule("GenericGpio", 1);
        var sharing = _services.AddParallelModule("GenericGpio", 1);
        var pin = Devices.Gpio[0];
        Send(MainViewChangeMessage.ModulesEdit);
        Page<ModulesEditViewModel>().OpenModuleInfoCommand.Execute(module);
        var dialog = Overlay<ModuleInfoDialogViewModel>();

        // Brushes[2] sets the module colour to that brush's colour, while Brushes[0] clears it to
        // null.
        dialog.SelectColorCommand.Execute(dialog.Brushes[2]);
        Assert.Equal(dialog.Brushes[2].Value.Color, module.Color);
        dialog.SelectColorCommand.Execute(dialog.Brushes[0]);
        Assert.Null(module.Color);

        // Disabling drops the instance and frees only this module's claim, so the pin stays used
        // by the module sharing it. Enabling again appends this module after that one.
        dialog.ToggleEnabledCommand.Execute(null);
        Assert.False(module.Enabled);
        Assert.Null(module.Instance);
        Assert.Equal([sharing], pin.UsedBy);
        dialog.ToggleEnabledCommand.Execute(null);
        Assert.NotNull(module.Instance);
        Assert.Equal([sharing, module], pin.UsedBy);

        // Deleting removes the module from the container and from the pin. The test then removes
        // the other module and ends once the overlay has closed.
        dialog.DeleteCommand.Execute(null);
        Assert.Equal([sharing], Container.Modules);
        Assert.Equal([sharing], pin.UsedBy);
        Container.Remove(sharing);
        await Until(() => _window.Overlay is null);
    }

    [AvaloniaFact]
    public async Task A_module_saved_disabled_claims_its_pins_only_once_it_is_enabled()
    {
        // A module saved with Enabled false loads without claiming pin 1, which is Gpio[0] here.
        using var services = await Start("""{"Modules": [{"Id": "GenericGpio", "Reference": "g", "Enabled": false, "DeviceOptions": {"$type": "Parallel", "Pins": [1]}}]}""");
        var module = Container.Modules.Single();
        Assert.Empty(Devices.Gpio[0].UsedBy);

        Container.ToggleModuleEnabled(module);
        Assert.Equal([module], Devices.Gpio[0].UsedBy);
        Container.ToggleModuleEnabled(module);
        Assert.Empty(Devices.Gpio[0].UsedBy);
    }

    [AvaloniaFact]
    public async Task Actions_page_toggles_fullscreen_in_the_window_and_the_settings_and_opens_the_tcp_page()
    {
        using var services = await Start();
        var configuration = _services.GetRequiredService<ApplicationConfigurationService>().Configuration;
        var window = _services.GetRequiredService<MainWindow>();
        Send(MainViewChangeMessage.SelectAction);
        var actions = Page<SelectActionViewModel>();

        // Each setting of FullscreenMode updates the saved Fullscreen flag and the main window's
        // state together.
        actions.FullscreenMode = false;
        Assert.Equal((false, WindowState.Normal), (configuration.Fullscreen, window.WindowState));
        actions.FullscreenMode = true;
        Assert.Equal((true, WindowState.FullScreen), (configuration.Fullscreen, window.WindowState));

        actions.TcpServerConfigurationCommand.Execute(null);
        Page<TcpServerConfigurationViewModel>();
    }

    [AvaloniaFact]
    public async Task Exported_modules_import_as_new_modules_with_their_own_references_and_claims()
    {
        using var services = await Start();
        var gpio = _services.AddParallelModule("GenericGpio", 1);
        _services.AddSpiModule("");
        var file = Path.GetTempFileName();
        // ActivatorUtilities fills the constructor's IStorageProvider with the given picker and
        // takes the rest from the provider. Export cannot run while nothing is selected.
        var export = ActivatorUtilities.CreateInstance<ExportModulesViewModel>(_services, FilePicker.For(file));
        Assert.False(export.ExportCommand.CanExecute(null));

        export.SelectedModules.Add(gpio);
        // The export writes the temporary file and returns to the list editor. The file holds a
        // JSON array with only the GPIO module and no Reference property.
        await export.ExportCommand.ExecuteAsync(null);

        Page<ModulesEditViewModel>();
        var json = File.ReadAllText(file);
        Assert.Equal("GenericGpio", JsonDocument.Parse(json).RootElement.EnumerateArray().Single().GetProperty("Id").GetString());
        Assert.DoesNotContain("Reference", json);

        var actions = ActivatorUtilities.CreateInstance<SelectActionViewModel>(_services, FilePicker.For(file));
        // Import reads the same file and opens the import page, where the test picks the loaded
        // module and imports it.
        await actions.ImportModulesCommand.ExecuteAsync(null);
        var import = Page<ImportModulesViewModel>();
        import.SelectedModules.Add(import.LoadedModules.Single());
        import.ImportCommand.Execute(null);

        Page<ModulesEditViewModel>();
        // The import becomes a third module with a new reference, claiming the same pin after the
        // original module.
        var imported = Container.Modules[2];
        Assert.Equal("GenericGpio", imported.Info.Id);
        Assert.NotEqual(gpio.Reference, imported.Reference);
        Assert.Equal([gpio, imported], Devices.Gpio[0].UsedBy);
    }

    [AvaloniaFact]
    public async Task Import_shows_each_wrong_entry_and_a_malformed_file()
    {
        using var services = await Start();
        var file = Path.GetTempFileName();
        // Each of the three entries fails in its own way: an unknown Id, a GPIO kind given SPI
        // options, and a parallel pin list the program rejects.
        File.WriteAllText(file, """
            [{"Id": "Nope", "DeviceOptions": {"$type": "Spi", "SpiBus": 0, "LePin": 1}},
             {"Id": "GenericGpio", "DeviceOptions": {"$type": "Spi", "SpiBus": 0, "LePin": 1}},
             {"Id": "GenericGpio", "DeviceOptions": {"$type": "Parallel", "Pins": [9]}}]
            """);
        var actions = ActivatorUtilities.CreateInstance<SelectActionViewModel>(_services, FilePicker.For(file));

        await actions.ImportModulesCommand.ExecuteAsync(null);

        Assert.Equal("Ошибки при импорте модулей:\nНе найден модуль с Id \"Nope\"\n" +
                     "Некорректная конфигурация устройства с Id \"GenericGpio\"\n" +
                     "Некорректная конфигурация устройства с Id \"GenericGpio\"", Overlay<MessageDialogViewModel>().Text);
        // The import page still opens, with nothing loaded.
        Assert.Empty(Page<ImportModulesViewModel>().LoadedModules);

        // Text that is not JSON gives a different message: a first line followed by further lines.
        File.WriteAllText(file, "{oops");
        await actions.ImportModulesCommand.ExecuteAsync(null);
        Assert.StartsWith("Неверный формат файла\n", Overlay<MessageDialogViewModel>().Text);
    }

    [AvaloniaFact]
    public async Task Duplicate_references_are_renamed_on_load_and_on_import_with_a_message()
    {
        const string gpio = """{"Id": "GenericGpio", "Reference": "a", "DeviceOptions": {"$type": "Parallel", "Pins": [1]}}""";
        // Two saved modules share the reference "a". The first keeps it, the second gets another
        // one, and a single loading error reports the change.
        using var services = await Start($$"""{"Modules": [{{gpio}}, {{gpio}}]}""");
        Assert.Equal("a", Container.Modules[0].Reference);
        Assert.NotEqual("a", Container.Modules[1].Reference);
        Assert.StartsWith("Ссылки на модули", Assert.Single(Container.ModulesLoadingErrors));

        // Importing the same entry again renames its reference too, since "a" is taken, and
        // reports this as the only error.
        var imported = Container.ImportModules($"[{gpio}]", out var errors);

        Assert.NotEqual("a", imported.Single().Reference);
        Assert.Contains("ссылка на добавляемый модуль изменена", Assert.Single(errors));
    }

    /// <summary>
    /// A module kind on I2C, which no plug-in provides; it keeps the data it was given.
    /// </summary>
    private class I2cChip : ModuleFactory
    {
        /// <summary>
        /// Built directly from metadata for an I2C interface, so the container can create this kind
        /// even though no plug-in lists it.
        /// </summary>
        public static readonly ModuleInfo Info = new(
            new ModuleMetadataAttribute { Id = "I2cChip", Title = "I2C chip", InterfaceType = InterfaceType.I2C }, new I2cChip());

        /// <summary>
        /// Device options are ignored. Every instance is a fresh Chip whose control is a plain
        /// TextBlock.
        /// </summary>
        public override ModuleInstance CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions) => new Chip();

        private class Chip : ModuleInstance
        {
            private JsonElement? _data;
            public override Control Control { get; } = new TextBlock();
            /// <summary>
            /// Returns exactly what LoadData stored, or null before any load.
            /// </summary>
            public override JsonElement? SaveData() => _data;
            public override void LoadData(JsonElement data) => _data = data;
        }
    }

    /// <summary>
    /// The file pickers, answering with one file at the given path.
    /// </summary>
    public class FilePicker : DispatchProxy
    {
        /// <summary>
        /// Set by Make after creation, because DispatchProxy.Create builds the proxy itself with no
        /// arguments.
        /// </summary>
        private string _path = "";

        public static IStorageProvider For(string path) => Make<IStorageProvider>(path);

        private static T Make<T>(string path)
        {
            // Each call builds a new proxy that implements T, carries the same path and routes
            // every member call to Invoke.
            var proxy = Create<T, FilePicker>();
            ((FilePicker)(object)proxy!)._path = path;
            return proxy;
        }

        /// <summary>
        /// Dispatches by member name. Both pickers answer with a storage file proxy for the path.
        /// That file's write stream creates or truncates the file, and its read stream opens it for
        /// reading. Any other member throws NotSupportedException, so code that touches one fails
        /// the test.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "SaveFilePickerAsync" => Task.FromResult<IStorageFile?>(Make<IStorageFile>(_path)),
            "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>([Make<IStorageFile>(_path)]),
            "OpenWriteAsync" => Task.FromResult<Stream>(File.Create(_path)),
            "OpenReadAsync" => Task.FromResult<Stream>(File.OpenRead(_path)),
            _ => throw new NotSupportedException(method.Name)
        };
    }
}
