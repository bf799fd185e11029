/*
 * Listens on a TCP port and runs framed text commands sent by clients. Start runs Execute on the
 * thread pool and returns a continuation that stops the listener and clears Enabled however
 * Execute ends. Stop cancels the token and hands back that continuation. Execute serves one client
 * at a time, reading a prefix byte, a 4-byte big-endian length and UTF-8 command bytes. It passes
 * the text to TcpCommandHandler on the UI thread and writes back any result with its own length
 * prefix.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Avalonia.Threading;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;
using TalneNex.Services.TcpCommands;

namespace TalneNex.Services;

/// <inheritdoc cref="ITcpCommandListenerService" />
public class TcpCommandListenerService : IDisposable, INotifyPropertyChanged, ITcpCommandListenerService
{
    private readonly TcpCommandHandler _tcpCommandHandler;
    private readonly IModuleTools _moduleTools;
    private readonly ApplicationConfigurationService _applicationConfiguration;

    /// <summary>
    /// Created lazily by Execute from _port and reused across restarts; ChangePort clears it so the
    /// next run binds the new port.
    /// </summary>
    private TcpListener? _tcpListener;
    private int _port;
    private bool _enabled;

    private CancellationTokenSource? _cancellationTokenSource;
    private Task? _executionTask;

    public event PropertyChangedEventHandler? PropertyChanged;

    public TcpCommandListenerService(TcpCommandHandler tcpCommandHandler,
                                     IModuleTools moduleTools,
                                     ApplicationConfigurationService applicationConfiguration)
    {
        _tcpCommandHandler = tcpCommandHandler;
        _moduleTools = moduleTools;
        _applicationConfiguration = applicationConfiguration;

        var configuration = applicationConfiguration.Configuration.Tcp;
        _port = configuration.Port;
        _enabled = configuration.Enabled;
        if (_enabled) Start();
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
            // Raises no event itself; ChangePort raises PropertyChanged for Port once the restart
            // is done.
            _port = value;
            _applicationConfiguration.Configuration.Tcp.Port = value;
        }
    }

    public Task Start(bool attachExceptionHandling = true)
    {
        _cancellationTokenSource = new CancellationTokenSource();
        var execution = Task.Run(() => Execute(_cancellationTokenSource.Token));
        // Runs after Execute ends in any way, including cancellation from Stop, and is the task
        // Stop and ChangePort await.
        _executionTask = execution.ContinueWith(_ =>
        {
            _tcpListener?.Stop();
            Enabled = false;
            _executionTask = null;
        });
        if (attachExceptionHandling)
            execution.ContinueWith(task =>
            {
                var exception = task.Exception!.InnerException!;
                // При отключении от Execute вылетает это исключение
                if (exception is SocketException { SocketErrorCode: SocketError.ConnectionReset }) return;
                _moduleTools.LogErrorAndShowMessage(exception,
                                                    $"Ошибка прослушивания порта {Port} для обработки удалённых комманд.\n"
                                                    // #+ - Для удобства сообщения
                                                    + exception.ToShortString());
            }, TaskContinuationOptions.OnlyOnFaulted);

        return _executionTask;
    }
    private async Task Execute(CancellationToken token)
    {
        _tcpListener ??= new TcpListener(System.Net.IPAddress.Any, _port);
        _tcpListener.Start();
        Enabled = true;

        // Читаем в этот лист (Не создаём каждый раза новый, для оптимизации)
        var data = new List<byte>(1024);
        while (true)
        {
            token.ThrowIfCancellationRequested();

            // An IOException wrapping a SocketException, as on an abrupt disconnect, is swallowed
            // and the outer loop accepts the next client; other exceptions end Execute.
            try
            {
                // Принимаем подключения
                using var client = await _tcpListener.AcceptTcpClientAsync(token);
                var stream = client.GetStream();

                // Clients are served one after another: the next accept waits until this loop ends
                // on disconnect, cancellation or an I/O error.
                while (client.Connected)
                {
                    token.ThrowIfCancellationRequested();

                    // Читаем префикс (асинхронно, чтобы Stop не ждал молчащего клиента)
                    var byteBuffer = new byte[1];
                    // A 0-byte read means the client closed and maps to -1; any byte other than 35
                    // is dropped and the next byte is tried as a prefix.
                    var prefixByte = await stream.ReadAsync(byteBuffer, token) is 1 ? byteBuffer[0] : -1;
                    // #+ - Отключился. Выходим
                    if (prefixByte == -1)
                        break;

                    // #! - Неверный префикс
                    if (prefixByte is not 35) continue; // while (client.Connected)

                    int length;
                    {
                        var lengthBytes = new byte[4];
                        // throwOnEndOfStream is false, so a stream closed mid-length returns fewer
                        // than 4 bytes and the frame is skipped instead of throwing. For example,
                        // bytes 00 00 01 02 give length 258.
                        var lengthRead = await stream.ReadAtLeastAsync(lengthBytes, 4, false, token);
                        if (lengthRead is 4) length = BinaryPrimitives.ReadInt32BigEndian(lengthBytes);
                        // #! - Не удалось считать длину
                        else continue; // while (client.Connected)
                    }

                    if (data.Count > 0)
                        // #+ - Буфер не пустой. Чистим
                        data.Clear();

                    // Читаем данные комманды
                    for (int i = 0; i < length; i++)
                    {
                        // If the client disconnects early, the list ends shorter than length and
                        // the whole frame is dropped below.
                        var dataByte = await stream.ReadAsync(byteBuffer, token) is 1 ? byteBuffer[0] : -1;
                        // #+ - Отключился. Выходим из цикла чтения
                        if (dataByte is -1) break;

                        // ReadAsync читает и перемещается в след. позицию; как и префикс, не держит Stop
                        data.Add((byte)dataByte);
                    }

                    // #+ - Неверная длина
                    if (data.Count != length) continue; // while (client.Connected)

                    string dataString;
                    byte[]? result;
                    {
                        dataString = Encoding.UTF8.GetString(data.ToArray());
                        // Обработка в UI потоке: комманды меняют список модулей, привязанный к экранам
                        try
                        {
                            // Handle may return null, in which case nothing is sent back for this
                            // command.
                            result = await Dispatcher.UIThread.InvokeAsync(() => _tcpCommandHandler.Handle(dataString));
                        }
                        catch (Exception e)
                        {
                            // A handler failure is not rethrown: it is logged with the command
                            // text and turned into an execution-error response, so the client
                            // still gets a reply.
                            _moduleTools.ExceptionsLogger.Log($"Ошибка обработки TCP комманды\n{dataString}\n{e}");
                            result = (TcpCommandResponse)TcpCommandResult.ExecutionError(e.ToShortString());
                        }
                    }

                    // Установлен результат комманды
                    if (result is not null)
                    {
                        // Преобразуем длину результата в байты
                        var resultPrefix = new byte[4 + result.Length];
                        // A 3-byte result becomes 7 bytes: 00 00 00 03 followed by the result.
                        BinaryPrimitives.WriteInt32BigEndian(resultPrefix, result.Length);
                        // Записываем данные в префикс
                        result.CopyTo(resultPrefix, 4);

                        await stream.WriteAsync(resultPrefix, token);
                    }
                }
            }
            catch (IOException e) when (e.InnerException is SocketException) { }
        }
    }

    public Task Stop()
    {
        _cancellationTokenSource?.Cancel();
        // Awaiting the result waits for the continuation from Start, so when it completes Enabled
        // is false and the listener is stopped.
        return _executionTask!;
    }

    public async Task ChangePort(int port)
    {
        // An unchanged port does nothing and raises no event.
        if (Port == port) return;

        Port = port;
        if (Enabled)
        {
            await Stop();
            // Cleared after the old run has finished so the restarted Execute creates a listener
            // on the new port.
            _tcpListener = null;
            Start();
        }
        else _tcpListener = null;

        OnPropertyChanged(nameof(Port));
    }

    public void Dispose() => Stop();

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
