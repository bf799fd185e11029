/*
 * Starts the program with a saved configuration of three modules and checks what it restores. That
 * covers the plug-in kinds and the known modules with their colour, enabled state and pin claims.
 * It also covers the error for the unknown Id, and the modules page opened on the first module
 * with that error shown over it.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Services;
using TalneNex.ViewModels;

namespace TalneNex.Tests;

public class StartTests
{
    [AvaloniaFact]
    public async Task Start_loads_the_plugins_and_restores_the_saved_modules_on_the_modules_page()
    {
        using var services = await TestProgram.Start("""
            {"Fullscreen": false, "Modules": [
              {"Id": "GenericGpio", "Reference": "gpio", "Color": "#ff112233", "DeviceOptions": {"$type": "Parallel", "Pins": [1, 2, 3]}},
              {"Id": "", "Reference": "spi", "Enabled": false, "DeviceOptions": {"$type": "Spi", "SpiBus": 0, "LePin": 2}},
              {"Id": "NoSuchModule", "Reference": "x", "DeviceOptions": {"$type": "Spi", "SpiBus": 0, "LePin": 1}}
            ]}
            """);
        var container = services.GetRequiredService<ModulesContainer>();
        var window = services.GetRequiredService<MainWindowViewModel>();

        // The unknown kind is dropped and reported, while the disabled SPI module is listed but
        // has no instance.
        Assert.Equal(11, container.AvailableModules.Length);
        Assert.Equal(["gpio", "spi"], container.Modules.Select(m => m.Reference));
        var gpio = container.Modules[0];
        // #ff112233 carries a full alpha byte, so it equals the colour parsed from #112233.
        Assert.Equal((Color?)Color.Parse("#112233"), gpio.Color);
        Assert.NotNull(gpio.Instance);
        Assert.Null(container.Modules[1].Instance);
        Assert.Equal([gpio], ((ParallelDeviceOptions)gpio.DeviceOptions).Pins[0].UsedBy);
        Assert.Equal(["Не найден модуль с Id \"NoSuchModule\""], container.ModulesLoadingErrors);
        Assert.Same(gpio, Assert.IsType<ModulesViewModel>(window.CurrentPage).SelectedTab);
        Assert.Contains("NoSuchModule", Assert.IsType<Dialogs.MessageDialogViewModel>(window.Overlay).Text);
    }
}
