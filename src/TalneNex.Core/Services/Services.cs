using System.Collections.Immutable;
using System.ComponentModel;
using TalneNex.Core.Devices;

namespace TalneNex.Core.Services;

/// <summary>
/// What the program hands every module for reporting errors.
/// </summary>
public interface IModuleTools
{
    IDialogService DialogService { get; }
    IExceptionsLogger ExceptionsLogger { get; }
    void LogErrorAndShowMessage(Exception? exception, string? messageText = null);
}

public interface IDialogService
{
    Task ShowMessage(string text);

    /// <summary>
    /// Completes when the dialog closes, faulted with the dialog's exception if it closed with one.
    /// </summary>
    Task ShowDialogAsync(DialogViewModelBase dialog, CancellationToken cancellationToken);
}

public interface IExceptionsLogger
{
    void Log(Exception? exception, string? message = null);
    void Log(string message);
}

public interface ITcpCommandListenerService : INotifyPropertyChanged
{
    bool Enabled { get; }
    int Port { get; }
    Task Start(bool attachExceptionHandling = true);
    Task Stop();
    Task ChangePort(int port);
}

/// <summary>
/// The program's link to the control board.
/// </summary>
public interface ISerialPortService
{
    bool IsConnected { get; }
}

/// <summary>
/// The control board's SPI buses with their LE lines, I2C buses and GPIO pins.
/// </summary>
public interface IAvailableDevices
{
    ImmutableArray<SpiBus> Spi { get; }
    ImmutableArray<I2cBus> I2c { get; }
    ImmutableArray<ParallelPin> Gpio { get; }
}
