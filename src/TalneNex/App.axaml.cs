/*
 * Starts the desktop program by building the dependency container and the main window on it.
 * CreateServices loads the board description from beside the executable and chooses between the
 * real board drivers and the StandIn ones. Long-lived services are registered as singletons, and
 * page view models as transients so that each visit gets a fresh page. CreateMainWindow then
 * resolves the pieces so that the modules container is wired into the window's view model and the
 * TCP listener is created before the window shows.
 */
using System.Device.Gpio;
using System.Device.Spi;
using System.IO;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ControlBoard;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core.Services;
using TalneNex.Dialogs;
using TalneNex.Services;
using TalneNex.Services.TcpCommands;
using TalneNex.ViewModels;
using TalneNex.ViewModels.Actions;
using TalneNex.ViewModels.ModuleConfiguration;
using TalneNex.Views;

namespace TalneNex;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // Only a classic desktop lifetime gets a window; other lifetimes start without one.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = CreateMainWindow(CreateServices(ApplicationConfigurationService.FileName));
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// The program's services. TALNENEX_BOARD=stand-in puts the control board's stand-in in place
    /// of the real GPIO and SPI drivers.
    /// </summary>
    public static ServiceProvider CreateServices(string configurationPath)
    {
        var standIn = Environment.GetEnvironmentVariable("TALNENEX_BOARD") == "stand-in";
        // Board.json is read from the executable's folder. A missing file throws before any
        // service is registered.
        var devices = AvailableDevices.Load(Path.Combine(AppContext.BaseDirectory, "Board.json"));
        var services = new ServiceCollection();

        services.AddSingleton(new ApplicationConfigurationService(configurationPath));
        services.AddSingleton<IAvailableDevices>(devices);
        // Connected when the StandIn drivers are chosen, or when every SPI bus on the board has
        // its device node. For example, buses 0 and 1 need /dev/spidev0.0 and /dev/spidev1.0.
        services.AddSingleton<ISerialPortService>(new SerialPortService(
            standIn || devices.Spi.All(b => File.Exists($"/dev/spidev{b.Number}.0"))));
        // Registered as a factory, so the controller is created on first use and then shared by
        // both device factories.
        services.AddSingleton(_ => standIn ? new GpioController(new StandInGpioDriver()) : new GpioController());
        services.AddSingleton(sp => new SpiDeviceFactory(sp.GetRequiredService<GpioController>(),
            standIn ? settings => new StandInSpiDevice(settings) : SpiDevice.Create));
        services.AddSingleton<IParallelDeviceFactory, ParallelDeviceFactory>();

        services.AddSingleton<MainWindowViewModel>();
        // The dialog service is the same MainWindowViewModel instance, not a second one.
        services.AddSingleton<IDialogService>(sp => sp.GetRequiredService<MainWindowViewModel>());
        services.AddSingleton<IExceptionsLogger, ExceptionsLogger>();
        services.AddSingleton<IModuleTools, ModuleTools>();
        services.AddSingleton<ModulesContainer>();
        services.AddSingleton<TcpCommandHandler>();
        services.AddSingleton<ITcpCommandListenerService, TcpCommandListenerService>();
        services.AddSingleton<MainWindow>();
        // The storage provider comes from the singleton window, so asking for it creates the
        // window if it does not exist yet.
        services.AddSingleton(sp => sp.GetRequiredService<MainWindow>().StorageProvider);

        services.AddTransient<ModulesViewModel>();
        services.AddTransient<ModulesEditViewModel>();
        services.AddTransient<ModuleAddViewModel>();
        services.AddTransient<SelectActionViewModel>();
        services.AddTransient<ExportModulesViewModel>();
        services.AddTransient<TcpServerConfigurationViewModel>();
        services.AddTransient<ImportModulesViewModelFactory>();
        services.AddTransient<ModuleConfigurationViewModelFactory>();
        services.AddTransient<ModuleInfoDialogViewModelFactory>();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// The window on the given services; the modules start loading, and the TCP port opens if the
    /// configuration says so.
    /// </summary>
    public static MainWindow CreateMainWindow(IServiceProvider services)
    {
        var viewModel = services.GetRequiredService<MainWindowViewModel>();
        viewModel.Status = services.GetRequiredService<ModulesContainer>();
        // Resolved only for what its construction does; the container keeps the instance.
        services.GetRequiredService<ITcpCommandListenerService>();
        var window = services.GetRequiredService<MainWindow>();
        window.DataContext = viewModel;
        window.Fullscreen = services.GetRequiredService<ApplicationConfigurationService>().Configuration.Fullscreen;
        return window;
    }
}
