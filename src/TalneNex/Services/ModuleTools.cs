/*
 * Bundles the dialog service and exception logger, and combines them into one error-reporting
 * call.
 */
using TalneNex.Core.Services;
using TalneNex.Core.Utils;

namespace TalneNex.Services;

/// <inheritdoc/>
public class ModuleTools(IDialogService dialogService,
                         IExceptionsLogger exceptionsLogger) : IModuleTools
{
    /// <inheritdoc/>
    public IDialogService DialogService { get; } = dialogService;
    /// <inheritdoc/>
    public IExceptionsLogger ExceptionsLogger { get; } = exceptionsLogger;

    /// <inheritdoc/>
    public void LogErrorAndShowMessage(Exception? exception, string? messageText = null)
    {
        // The message falls back from the given text to the exception's short form, then to a
        // fixed default.
        DialogService.ShowMessage(messageText ?? exception?.ToShortString() ?? "Неизвестная ошибка");
        ExceptionsLogger.Log(exception, null);
    }
}
