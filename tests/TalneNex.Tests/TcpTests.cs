/*
 * Runs the program with its TCP command port on a free loopback port and talks to it through a
 * real client. A request is '#', a big-endian 32-bit length and that many UTF-8 bytes of command
 * text. A reply is a big-endian 32-bit length followed by UTF-8 JSON. Most replies carry Status,
 * Message and Data, which the Status and Ok helpers check and unwrap, while the modules command
 * replies with a bare array. Session holds the client, and the service provider too when it
 * started the program.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Services;
using TalneNex.ViewModels;
using TalneNex.ViewModels.Actions;

namespace TalneNex.Tests;

/// <summary>
/// The TCP command port of the running program, through the real listener on a loopback port.
/// </summary>
public class TcpTests
{
    /// <summary>
    /// Bounds each reply read and each awaited page command, so a silent server fails the test
    /// instead of hanging it.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    [AvaloniaFact]
    public async Task Modules_replies_a_bare_array_of_the_modules()
    {
        using var s = await Session.Start();
        var spi = s.Services.AddSpiModule("AD7124-8", 0, 2);
        s.Services.AddParallelModule("GenericGpio", 1, 2);

        // Each module in the reply has its Id, Reference and device options with their $type, in
        // the order the modules were added.
        var reply = await s.Send("modules");

        Assert.Equal(JsonValueKind.Array, reply.ValueKind);
        Assert.Equal(["AD7124-8", spi.Reference, "Spi", "2"],
            [reply[0].GetProperty("Id").GetString(), reply[0].GetProperty("Reference").GetString(),
             reply[0].GetProperty("DeviceOptions").GetProperty("$type").GetString(),
             reply[0].GetProperty("DeviceOptions").GetProperty("LePin").ToString()]);
        Assert.Equal("[1,2]", reply[1].GetProperty("DeviceOptions").GetProperty("Pins").GetRawText());
    }

    [AvaloniaFact]
    public async Task Available_modules_replies_the_plug_ins()
    {
        using var s = await Session.Start();

        var data = Ok(await s.Send("available_modules"));

        var gpio = data.EnumerateArray().Single(m => m.GetProperty("Id").GetString() == "GenericGpio");
        // InterfaceType is serialized as its number, not its name.
        Assert.Equal((int)InterfaceType.Parallel, gpio.GetProperty("InterfaceType").GetInt32());
        Assert.Contains(data.EnumerateArray(), m => m.GetProperty("Id").GetString() == "AD7124-8");
    }

    [AvaloniaFact]
    public async Task Modules_count_replies_the_count()
    {
        using var s = await Session.Start();
        s.Services.AddSpiModule("AD7124-8");

        Assert.Equal(1, Ok(await s.Send("modules_count")).GetProperty("Count").GetInt32());
    }

    [AvaloniaFact]
    public async Task Show_module_selects_its_tab_on_the_modules_page()
    {
        // Windows of the programs started by earlier tests would take the message too.
        WeakReferenceMessenger.Default.Reset();
        using var s = await Session.Start();
        s.Services.AddSpiModule("AD7124-8");
        var second = s.Services.AddParallelModule("GenericGpio", 1);

        // A leading @ marks a module reference. Queued UI-thread jobs are run before the page is
        // checked.
        Ok(await s.Send("show_module @" + second.Reference));
        Dispatcher.UIThread.RunJobs();

        var page = Assert.IsType<ModulesViewModel>(s.Services.GetRequiredService<MainWindowViewModel>().CurrentPage);
        Assert.Same(second, page.SelectedTab);
        Assert.Equal("Module not found", Status("ModuleNotFound", await s.Send("show_module nope")));
        // The command's own exception, not the reflection wrapper around it.
        Assert.StartsWith("IndexOutOfRangeException", Status("ExecutionError", await s.Send("show_module ")));
    }

    [AvaloniaFact]
    public async Task Add_module_creates_claims_and_lists_the_module_on_the_UI_thread()
    {
        using var s = await Session.Start();
        var devices = s.Services.GetRequiredService<IAvailableDevices>();
        var onUiThread = new List<bool>();
        // Records, for every change to the module list, whether it happened on the UI thread. Both
        // adds are expected to report true.
        s.Container.Modules.CollectionChanged += (_, _) => onUiThread.Add(Dispatcher.UIThread.CheckAccess());

        var data = Ok(await s.Send("add_module AD7124-8 bus=0 le=2"));
        // The repeated 3 is kept once, so the module ends with pins 3 and 5.
        Ok(await s.Send("add_module GenericGpio pins=3,3,5"));

        var spi = s.Container.Modules[0];
        Assert.Equal(("AD7124-8", spi.Reference), (data.GetProperty("Id").GetString(), data.GetProperty("Reference").GetString()));
        Assert.NotNull(spi.Instance);
        // le picks the LE line by its number, here 2 on bus 0.
        Assert.Contains(spi, devices.Spi[0].Le.Single(l => l.Number == 2).UsedBy);
        var gpio = Assert.IsType<ParallelDeviceOptions>(s.Container.Modules[1].DeviceOptions);
        Assert.Equal([3, 5], gpio.Pins.Select(p => p.Number));
        Assert.Contains(s.Container.Modules[1], devices.Gpio.Single(p => p.Number == 5).UsedBy);
        Assert.Equal([true, true], onUiThread);
    }

    [AvaloniaFact]
    public async Task Add_module_replies_what_is_wrong_and_adds_nothing()
    {
        using var s = await Session.Start();

        Assert.Equal("Module not found", Status("ModuleNotFound", await s.Send("add_module Nope bus=0 le=1")));
        (string Command, string Message)[] cases =
        [
            ("add_module AD7124-8", "Arguments bus or le are missing."),
            ("add_module AD7124-8 bus=x le=1", "Arguments bus or le are missing."),
            ("add_module AD7124-8 bus=9 le=1", "Spi bus with this number does not exist."),
            ("add_module AD7124-8 bus=0 le=9", "Spi le with this number does not exist."),
            ("add_module GenericGpio", "The pins argument is missing."),
            ("add_module GenericGpio pins=1,x", "Invalid arguments"),
            ("add_module GenericGpio pins=1,99,98", "Invalid pin numbers: 99, 98.")
        ];
        // Each case fails at a different check. The last one lists every unknown pin in the order
        // given.
        foreach (var (command, message) in cases)
            Assert.Equal(message, Status("InvalidArguments", await s.Send(command)));
        // None of the failed commands leaves a module behind.
        Assert.Empty(s.Container.Modules);
    }

    [AvaloniaFact]
    public async Task Import_modules_adds_what_it_can_and_reports_the_rest()
    {
        using var s = await Session.Start();
        const string json = """
            [{"Id":"GenericGpio","Reference":"abc","DeviceOptions":{"$type":"Parallel","Pins":[4]}},
             {"Id":"Nope","DeviceOptions":{"$type":"Parallel","Pins":[5]}}]
            """;

        // The valid entry keeps its reference "abc" and is imported, while the unknown Id becomes
        // the single import error.
        var data = Ok(await s.Send("import_modules " + json));

        Assert.Equal("abc", data.GetProperty("Modules")[0].GetProperty("Reference").GetString());
        Assert.Single(data.GetProperty("ImportErrors").EnumerateArray());
        var module = Assert.Single(s.Container.Modules);
        Assert.Contains(module, s.Services.GetRequiredService<IAvailableDevices>().Gpio.Single(p => p.Number == 4).UsedBy);
        // Broken JSON is refused as InvalidArguments.
        Status("InvalidArguments", await s.Send("import_modules [{bad"));
    }

    [AvaloniaFact]
    public async Task Export_modules_exports_by_reference_or_index_without_references()
    {
        using var s = await Session.Start();
        s.Services.AddSpiModule("AD7124-8");
        var gpio = s.Services.AddParallelModule("GenericGpio", 1);

        // Arguments may be split by commas or spaces and may mix @references with indices. The
        // result follows the argument order and leaves out references.
        var data = Ok(await s.Send($"export_modules @{gpio.Reference}, 0"));

        Assert.Equal(["GenericGpio", "AD7124-8"], data.EnumerateArray().Select(m => m.GetProperty("Id").GetString()));
        Assert.All(data.EnumerateArray(), m => Assert.False(m.TryGetProperty("Reference", out _)));
        // With no arguments the reply is an empty array. Unknown names are all listed in one
        // ModuleNotFound message.
        Assert.Empty(Ok(await s.Send("export_modules ")).EnumerateArray());
        Assert.Equal("Modules x, 7 not found", Status("ModuleNotFound", await s.Send("export_modules x 7")));
    }

    [AvaloniaFact]
    public async Task Remove_modules_all_removes_every_module_and_frees_its_devices()
    {
        using var s = await Session.Start();
        var devices = s.Services.GetRequiredService<IAvailableDevices>();
        s.Services.AddSpiModule("AD7124-8", 0, 1);
        s.Services.AddParallelModule("GenericGpio", 1, 2);

        // One unknown name among the arguments stops the whole command, and both modules are still
        // there.
        Assert.Equal("Modules zzz not found", Status("ModuleNotFound", await s.Send("remove_modules 0 zzz")));
        Assert.Equal(2, s.Container.Modules.Count);

        // * removes every module and frees the SPI LE line and every GPIO pin they held.
        var reply = await s.Send("remove_modules *");

        Assert.Equal("Ok. Removed 2 modules.", Status("Ok", reply));
        Assert.Equal(2, reply.GetProperty("Data").GetProperty("RemovedModules").GetArrayLength());
        Assert.Empty(s.Container.Modules);
        Assert.Empty(devices.Spi[0].Le[0].UsedBy);
        Assert.All(devices.Gpio, p => Assert.Empty(p.UsedBy));
    }

    [AvaloniaFact]
    public async Task Module_commands_find_the_module_by_index_or_reference()
    {
        using var s = await Session.Start();
        var module = s.Services.AddSpiModule("AD7124-8");
        // Imports a module whose reference is all digits, to see how a number that is no valid
        // index is resolved.
        Ok(await s.Send("""import_modules [{"Id":"GenericGpio","Reference":"99999999999","DeviceOptions":{"$type":"Parallel","Pins":[1]}}]"""));

        // A found module that does not handle the command gives UnknownCommand.
        foreach (var command in new[] { ">0 status", $">@{module.Reference} status", ">99999999999 status" })
            Assert.Equal("Unknown command", Status("UnknownCommand", await s.Send(command)));
        // Index 2 is past the two modules and "nope" is no reference, so neither is found.
        foreach (var command in new[] { ">2 status", ">@nope status" })
            Assert.Equal("Module not found", Status("ModuleNotFound", await s.Send(command)));
    }

    [AvaloniaFact]
    public async Task A_frame_is_read_after_stray_bytes_and_in_pieces_and_other_text_is_an_unknown_command()
    {
        using var s = await Session.Start();

        // Two stray bytes come before the frame's '#', and every byte is written on its own with a
        // short pause. The reader has to skip the noise and join the pieces.
        foreach (var b in "xy"u8.ToArray().Concat(Session.Frame("modules_count")))
        {
            await s.Write([b]);
            await Task.Delay(5);
        }
        // The reply is read directly here, since the frame was written by hand.
        Assert.Equal(0, Ok(TestProgram.Json(await s.Reply())).GetProperty("Count").GetInt32());

        // A trailing space, an extra argument, and a module index with no command all count as
        // unknown.
        foreach (var command in new[] { "bogus", "modules ", "modules_count 1", ">0" })
            Assert.Equal("Unknown command", Status("UnknownCommand", await s.Send(command)));
    }

    [AvaloniaFact]
    public async Task Tcp_page_stops_with_a_client_connected_starts_and_changes_the_port()
    {
        using var s = await Session.Start();
        var listener = s.Services.GetRequiredService<ITcpCommandListenerService>();
        var page = s.Services.GetRequiredService<TcpServerConfigurationViewModel>();
        // Two more free ports: one to start on after a stop, and one to move to while running.
        var (oldPort, stoppedPort, runningPort) = (listener.Port, Session.FreePort(), Session.FreePort());
        // Eight bytes are the five-byte header and the first three command bytes, so this client
        // holds the connection with a frame unfinished.
        await s.Write(Session.Frame("modules_count")[..8]); // the client falls silent mid-frame

        // Stopping has to finish within Timeout despite that client. After that, the old port
        // refuses connections.
        await page.ToggleCommand.ExecuteAsync(null).WaitAsync(Timeout);
        Assert.False(listener.Enabled);
        await Assert.ThrowsAsync<SocketException>(() => new TcpClient().ConnectAsync(IPAddress.Loopback, oldPort));

        // While stopped, a new port is stored and Toggle starts the listener on it.
        page.Port = stoppedPort;
        await page.ToggleCommand.ExecuteAsync(null);
        using (var client = await Session.Connect(s.Services, stoppedPort))
            Ok(await client.Send("modules_count"));

        page.Port = runningPort;
        Assert.True(page.CanChangePort);
        // With the listener running, ChangePort moves it to the new port. The previous port then
        // refuses connections, and the configuration keeps the new one.
        await page.ChangePortCommand.ExecuteAsync(null).WaitAsync(Timeout);
        using (var client = await Session.Connect(s.Services, runningPort))
            Ok(await client.Send("modules_count"));
        await Assert.ThrowsAsync<SocketException>(() => new TcpClient().ConnectAsync(IPAddress.Loopback, stoppedPort));
        Assert.Equal(runningPort, s.Services.GetRequiredService<ApplicationConfigurationService>().Configuration.Tcp.Port);
    }

    [AvaloniaFact]
    public async Task Tcp_page_shows_the_listening_error_for_an_invalid_port_typed_while_running()
    {
        using var s = await Session.Start();
        var page = s.Services.GetRequiredService<TcpServerConfigurationViewModel>();
        var window = s.Services.GetRequiredService<MainWindowViewModel>();

        // A negative port is not refused up front. The attempt to listen fails, shows an error
        // dialog naming the port, and leaves the listener disabled.
        page.Port = -5;
        await page.ChangePortCommand.ExecuteAsync(null).WaitAsync(Timeout);

        await TestProgram.Until(() => window.Overlay is Dialogs.MessageDialogViewModel);
        Assert.StartsWith("Ошибка прослушивания порта -5", ((Dialogs.MessageDialogViewModel)window.Overlay!).Text);
        Assert.False(s.Services.GetRequiredService<ITcpCommandListenerService>().Enabled);
    }

    /// <summary>
    /// Asserts the reply's Status and returns its Message so the caller can compare it.
    /// </summary>
    private static string Status(string status, JsonElement reply)
    {
        Assert.Equal(status, reply.GetProperty("Status").GetString());
        return reply.GetProperty("Message").GetString()!;
    }

    /// <summary>
    /// Returns the Data of a reply whose Status is Ok.
    /// </summary>
    private static JsonElement Ok(JsonElement reply)
    {
        Status("Ok", reply);
        return reply.GetProperty("Data");
    }

    /// <summary>
    /// The program started with its port enabled on a free port, and a client connected to it.
    /// </summary>
    private sealed class Session(ServiceProvider services, TcpClient tcp, bool ownsServices) : IDisposable
    {
        public ServiceProvider Services => services;
        public ModulesContainer Container => services.GetRequiredService<ModulesContainer>();

        /// <summary>
        /// Binding to port 0 lets the system choose an unused loopback port, which is read back and
        /// released for the program to take.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static async Task<Session> Start()
        {
            var port = FreePort();
            // The program starts with the TCP port enabled on that number and fullscreen off.
            var services = await TestProgram.Start($$"""{"Tcp":{"Enabled":true,"Port":{{port}}},"Fullscreen":false}""");
            return await Connect(services, port, ownsServices: true);
        }

        /// <summary>
        /// Connects once the listener, which starts on a pool thread, takes connections.
        /// </summary>
        public static async Task<Session> Connect(ServiceProvider services, int port, bool ownsServices = false)
        {
            // Tries up to 101 times, 20 ms apart. Once i reaches 100 the filter no longer catches,
            // and the SocketException reaches the caller.
            for (var i = 0; ; i++)
            {
                var tcp = new TcpClient();
                try
                {
                    await tcp.ConnectAsync(IPAddress.Loopback, port);
                    return new Session(services, tcp, ownsServices);
                }
                catch (SocketException) when (i < 100)
                {
                    // A failed client is disposed, and the next attempt makes a fresh one.
                    tcp.Dispose();
                    await Task.Delay(20);
                }
            }
        }

        public static byte[] Frame(string command)
        {
            var text = Encoding.UTF8.GetBytes(command);
            // Example: modules_count is 13 bytes, so its frame is 18 bytes: '#', then 00 00 00 0D,
            // then the text.
            var frame = new byte[5 + text.Length];
            frame[0] = (byte)'#';
            BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(1), text.Length);
            text.CopyTo(frame, 5);
            return frame;
        }

        public Task Write(byte[] bytes) => tcp.GetStream().WriteAsync(bytes).AsTask();

        public async Task<string> Reply()
        {
            var length = new byte[4];
            await tcp.GetStream().ReadExactlyAsync(length).AsTask().WaitAsync(Timeout);
            // The length prefix sizes the buffer, and ReadExactlyAsync waits for every byte
            // however the data arrives split.
            var reply = new byte[BinaryPrimitives.ReadInt32BigEndian(length)];
            await tcp.GetStream().ReadExactlyAsync(reply).AsTask().WaitAsync(Timeout);
            return Encoding.UTF8.GetString(reply);
        }

        /// <summary>
        /// Sends one request and reads one reply. Nothing pairs replies with requests, so they are
        /// taken in order.
        /// </summary>
        public async Task<JsonElement> Send(string command)
        {
            await Write(Frame(command));
            return TestProgram.Json(await Reply());
        }

        public void Dispose()
        {
            tcp.Dispose();
            // Only the session that started the program disposes the provider. One made by Connect
            // on a borrowed provider leaves it running.
            if (ownsServices) services.Dispose();
        }
    }
}
