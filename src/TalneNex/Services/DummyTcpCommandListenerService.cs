/*
 * Implements the TCP command listener interface without any socket. Start, Stop and ChangePort
 * only set Enabled and Port. Their setters raise PropertyChanged on a real change and always write
 * the value back into the shared Tcp configuration, so settings stay persisted and bindable as
 * with the networked listener.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TalneNex.Core.Services;

namespace TalneNex.Services;

/// <summary>
///     Служба не использующая сетевое прослушивание TCP комманд <see cref="ITcpCommandListenerService" />
/// </summary>
public class DummyTcpCommandListenerService : ITcpCommandListenerService, INotifyPropertyChanged
{
    private readonly ApplicationConfigurationService _applicationConfiguration;

    private int _port;
    private bool _enabled;

    public DummyTcpCommandListenerService(ApplicationConfigurationService applicationConfiguration)
    {
        _applicationConfiguration = applicationConfiguration;
        var configuration = applicationConfiguration.Configuration.Tcp;
        // Goes through the setters, so a configured port of 5000 moves _port from 0 to 5000 and
        // raises PropertyChanged for Port.
        Port = configuration.Port;
        Enabled = configuration.Enabled;
        if (Enabled) Start();
    }

    public bool Enabled
    {
        get => _enabled;
        private set
        {
            SetField(ref _enabled, value);
            _applicationConfiguration.Configuration.Tcp.Enabled = value;
        }
    }
    public int Port
    {
        get => _port;
        private set
        {
            SetField(ref _port, value);
            _applicationConfiguration.Configuration.Tcp.Port = value;
        }
    }

    /// <summary>
    /// Completes synchronously, and the parameter is ignored.
    /// </summary>
    public async Task Start(bool attachExceptionHandling = true) => Enabled = true;
    public async Task Stop() => Enabled = false;

    public async Task ChangePort(int port) => Port = port;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values raise no event and return false.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
