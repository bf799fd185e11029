/*
 * Shows this machine's IPv4 address and lets the user start and stop the TCP command listener and
 * choose its port. While the listener is stopped, port edits are applied to the service at once.
 * While it runs, edits are held until ChangePort applies them, and stopping it through Toggle
 * applies the current Port.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Services;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TalneNex.ViewModels.Actions;

public partial class TcpServerConfigurationViewModel : ViewModelBase
{
    private readonly IModuleTools _moduleTools;
    private int _port;

    public TcpServerConfigurationViewModel(IModuleTools moduleTools, ITcpCommandListenerService tcpCommandListenerService)
    {
        TcpCommandListenerService = tcpCommandListenerService;
        _moduleTools = moduleTools;
        // Shows "-" when no local address can be found.
        IpAddress = GetLocalIpAddress()?.ToString() ?? "-";
        _port = tcpCommandListenerService.Port;
    }

    public string IpAddress { get; }
    public ITcpCommandListenerService TcpCommandListenerService { get; }

    /// <summary>
    /// Only true while the listener runs and the edited port differs from the one the service uses.
    /// </summary>
    public bool CanChangePort => Port != TcpCommandListenerService.Port && TcpCommandListenerService.Enabled;
    public int Port
    {
        get => _port;
        set
        { 
            if (_port == value)
                return;
            _port = value;
            if (!TcpCommandListenerService.Enabled)
                TcpCommandListenerService.ChangePort(value).Wait();
            OnPropertyChanged(nameof(Port));
            OnPropertyChanged(nameof(CanChangePort));
            ChangePortCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand]
    private void Back() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.SelectAction);

    [RelayCommand]
    private async Task Toggle()
    {
        if (TcpCommandListenerService.Enabled)
        {
            await TcpCommandListenerService.Stop();
            // Applying Port after stopping means an edit made while running takes effect on the
            // next start.
            await TcpCommandListenerService.ChangePort(Port);
        }
        else
            TcpCommandListenerService.Start(attachExceptionHandling: true);
    }

    [RelayCommand(CanExecute = nameof(CanChangePort))]
    private async Task ChangePort()
    {
        await TcpCommandListenerService.ChangePort(Port);
        // The service port now equals Port, so CanChangePort is false and the command is disabled
        // again.
        ChangePortCommand.NotifyCanExecuteChanged();
    }

    public static IPAddress? GetLocalIpAddress()
    {
        IPAddress? localIPAddress = null;
        try
        {
            // Connecting a UDP socket sends nothing. It only makes the OS choose the local
            // interface that routes to that address (TALNENEX_ROUTE_PROBE, else a public one), and
            // its IPv4 address is read back. Any failure, such as no network, yields null.
            using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
            socket.Connect(Environment.GetEnvironmentVariable("TALNENEX_ROUTE_PROBE") ?? "8.8.8.8", 65530);
            var endPoint = socket.LocalEndPoint as IPEndPoint;
            localIPAddress = endPoint?.Address;
        }
        catch (Exception)
        {
            // ignored
        }
        return localIPAddress;
    }
}
