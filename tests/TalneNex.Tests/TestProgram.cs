using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Avalonia.Headless;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Services;

[assembly: AvaloniaTestApplication(typeof(TalneNex.Tests.TestProgram))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalneNex.Tests;

/// <summary>
/// Starts the program as its App does, on the stand-in board, with a configuration file of its own.
/// </summary>
public static class TestProgram
{
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IServiceProvider, string> Paths = new();
    private static readonly List<ModulesContainer> Started = [];
    private static readonly AsyncLocal<object?> InTest = new();

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>
    /// The program's services once its modules have loaded; the file holds the given configuration
    /// (JSON), or nothing.
    /// </summary>
    public static async Task<ServiceProvider> Start(string? configurationJson = null, string? path = null)
    {
        // At a test's first start the modules of earlier tests' programs stop, so their timers and
        // loops no longer reach the board.
        if (InTest.Value is null)
        {
            foreach (var module in Started.SelectMany(c => c.Modules ?? []).ToArray())
                try { (module.Instance as IDisposable)?.Dispose(); } catch (ObjectDisposedException) { }
            Started.Clear();
            InTest.Value = new object();
        }
        Environment.SetEnvironmentVariable("TALNENEX_BOARD", "stand-in");
        Environment.SetEnvironmentVariable("TALNENEX_ROUTE_PROBE", "127.0.0.1");
        // Window view models of programs started before stay registered for messages.
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Reset();
        path ??= Path.Combine(Path.GetTempPath(), $"talnenex-{Guid.NewGuid()}.json");
        if (configurationJson is not null) File.WriteAllText(path, configurationJson);
        var services = App.CreateServices(path);
        Paths.Add(services, path);
        App.CreateMainWindow(services);
        Started.Add(services.GetRequiredService<ModulesContainer>());
        await services.GetRequiredService<ModulesContainer>().Task;
        Dispatcher.UIThread.RunJobs();
        return services;
    }

    /// <summary>
    /// Saves the modules, closes this program and starts another on the same configuration file.
    /// </summary>
    public static async Task<ServiceProvider> Restart(ServiceProvider services)
    {
        services.GetRequiredService<ModulesContainer>().SaveModules();
        Paths.TryGetValue(services, out var path);
        foreach (var module in services.GetRequiredService<ModulesContainer>().Modules) (module.Instance as IDisposable)?.Dispose();
        await services.DisposeAsync();
        return await Start(path: path);
    }

    /// <summary>
    /// Adds a module as the add_module command does: created, its resources claimed, listed.
    /// </summary>
    public static Module AddModule(this IServiceProvider services, string id, Func<IAvailableDevices, DeviceOptions> options)
    {
        var container = services.GetRequiredService<ModulesContainer>();
        var devices = services.GetRequiredService<IAvailableDevices>();
        var module = container.CreateModule(container.AvailableModules.Single(m => m.Id == id), options(devices));
        container.AddModuleDeviceOptionsToUsed(module);
        container.Modules.Add(module);
        return module;
    }

    public static Module AddSpiModule(this IServiceProvider services, string id, int bus = 0, int le = 1) =>
        services.AddModule(id, d => new SpiDeviceOptions(d.Spi[bus], d.Spi[bus].Le.Single(l => l.Number == le)));

    public static Module AddParallelModule(this IServiceProvider services, string id, params int[] pins) =>
        services.AddModule(id, d => new ParallelDeviceOptions(pins.Select(n => d.Gpio.Single(p => p.Number == n))));

    /// <summary>
    /// What the stand-in board recorded from here on: "GPIO 5 Low", "SPI 0 write 0A0B", ...
    /// </summary>
    public static Func<string[]> WatchBoard()
    {
        var start = ControlBoard.StandInBoard.Count;
        return () => ControlBoard.StandInBoard.Since(start);
    }

    /// <summary>
    /// The SPI bytes the board recorded, as hex: "SPI 0 write 0A0B" gives "0A0B".
    /// </summary>
    public static string[] SpiFrames(Func<string[]> board) => board().Where(e => e.StartsWith("SPI")).Select(e => e[12..]).ToArray();

    /// <summary>
    /// A module's own screen, shown in a window as the modules page shows it.
    /// </summary>
    public static Control Show(Module module)
    {
        var view = module.Instance!.Control;
        new Window { Content = view }.Show();
        return view;
    }

    public static T Open<T>(Module module, out Control view)
    {
        view = Show(module);
        return (T)view.DataContext!;
    }

    /// <summary>
    /// Presses the button whose label is the given text.
    /// </summary>
    public static void Press(Control view, string label)
    {
        var button = view.GetVisualDescendants().OfType<Button>()
            .Single(b => b.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == label));
        button.Command!.Execute(button.CommandParameter);
    }

    /// <summary>
    /// Runs the UI thread's work until the condition holds, five seconds at most.
    /// </summary>
    public static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 500 && !done(); i++)
        {
            await Task.Delay(10);
            Dispatcher.UIThread.RunJobs();
        }
        Assert.True(done());
    }

    /// <summary>
    /// Lets throttled writes and timers run.
    /// </summary>
    public static async Task Settle()
    {
        await Task.Delay(300);
        Dispatcher.UIThread.RunJobs();
    }

    public static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;
}
