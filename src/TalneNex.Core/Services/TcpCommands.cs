using System.Reflection;
using System.Text;
using System.Text.Json;
using TalneNex.Utils;

namespace TalneNex.Core.Services;

/// <summary>
/// Marks a command method. A name ending in a space takes the rest of the message as its one
/// string argument; any other name must match the whole message.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class CommandAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public abstract class CommandHandlerBase<TResponse>
{
    protected bool TryHandle(string message, out TResponse? response)
    {
        foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var name = method.GetCustomAttribute<CommandAttribute>()?.Name;
            if (name is null) continue;

            if (name.EndsWith(' '))
            {
                if (!message.StartsWith(name, StringComparison.Ordinal)) continue;
                response = (TResponse?)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, [message[name.Length..]], null);
                return true;
            }

            if (message != name) continue;
            response = (TResponse?)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            return true;
        }

        response = default;
        return false;
    }
}

/// <summary>
/// A reply to a TCP command: UTF-8 JSON text.
/// </summary>
public class TcpCommandResponse(string json)
{
    public string Json { get; } = json;

    public static implicit operator TcpCommandResponse(string json) => new(json);

    public static implicit operator byte[](TcpCommandResponse response) => Encoding.UTF8.GetBytes(response.Json);
}

/// <summary>
/// The reply envelope: {"Status":"Ok","Message":"…","Data":…}.
/// </summary>
public class TcpCommandResult(string status, string message, object? data)
    : TcpCommandResponse(JsonSerializer.Serialize(new { Status = status, Message = message, Data = data }, JsonOptionsConstants.Options))
{
    public static TcpCommandResult Ok(string message, object? data = null) => new(nameof(Ok), message, data);
    public static TcpCommandResult ModuleNotFound(string message) => new(nameof(ModuleNotFound), message, null);
    public static TcpCommandResult UnknownCommand(string message) => new(nameof(UnknownCommand), message, null);
    public static TcpCommandResult InvalidArguments(string message) => new(nameof(InvalidArguments), message, null);
    public static TcpCommandResult ExecutionError(string message) => new(nameof(ExecutionError), message, null);
}
