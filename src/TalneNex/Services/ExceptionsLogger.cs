using TalneNex.Core.Services;

namespace TalneNex.Services;

/// <summary>
/// Writes errors to the standard error stream.
/// </summary>
public class ExceptionsLogger : IExceptionsLogger
{
    public void Log(Exception? exception, string? message = null) =>
        Log(string.Join("\n", new[] { message, exception?.ToString() }.Where(s => s is not null)));

    public void Log(string message) => Console.Error.WriteLine($"{DateTime.Now:O} {message}");
}
