/*
 * Backs the action menu. It navigates by message to export, TCP server configuration or module
 * editing, toggles fullscreen, and imports modules from one JSON file chosen in a picker.
 * Fullscreen starts from the stored configuration, and each change is written back and broadcast.
 * Import reads the whole file as text and has the container parse module info. It shows any
 * per-module errors, then opens the import view with whatever was loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Services;
using TalneNex.Views;

namespace TalneNex.ViewModels.Actions;

public partial class SelectActionViewModel : ViewModelBase
{
    private readonly FilePickerOpenOptions _importModulesFilePickerOptions;
    private readonly ModulesContainer _modulesContainer;
    private readonly IModuleTools _moduleTools;
    private readonly IStorageProvider _storageProvider;
    private readonly ApplicationConfigurationService _applicationConfiguration;

    private bool _fullscreenMode;

    public SelectActionViewModel(
        IStorageProvider storageProvider,
        IModuleTools moduleTools,
        ModulesContainer modulesContainer,
        ApplicationConfigurationService applicationConfiguration)
    {
        // The picker allows one file, filtered to .json by pattern and MIME type.
        _importModulesFilePickerOptions = new FilePickerOpenOptions
        {
            Title = "Импорт модулей",
            AllowMultiple = false,
            FileTypeFilter = [
                new FilePickerFileType("json") { MimeTypes = ["application/json"], Patterns = ["*.json"] },
            ]
        };
        _storageProvider = storageProvider;
        _moduleTools = moduleTools;
        _modulesContainer = modulesContainer;
        _applicationConfiguration = applicationConfiguration;
        // The field is set directly rather than through the property, so construction raises no
        // change event and sends no message.
        _fullscreenMode = applicationConfiguration.Configuration.Fullscreen;
    }

    public bool FullscreenMode
    {
        get => _fullscreenMode;
        set
        {
            if (_fullscreenMode == value)
                return;
            _fullscreenMode = value;
            OnPropertyChanged();

            // The new value goes into the configuration and to listeners of
            // ChangeFullscreenModeMessage.
            _applicationConfiguration.Configuration.Fullscreen = FullscreenMode;
            WeakReferenceMessenger.Default.Send(new ChangeFullscreenModeMessage(_fullscreenMode));
        }
    }

    [RelayCommand]
    private void Back() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ModulesEdit);

    [RelayCommand]
    private void ExportModules() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ExportModules);

    [RelayCommand]
    private async Task ImportModules()
    {
        var file = await _storageProvider.OpenFilePickerAsync(_importModulesFilePickerOptions);
        // Cancelling the picker yields an empty list, which ends the command without a message.
        if (file.Count != 1)
            return;
        try
        {
            await using var readStream = await file.First().OpenReadAsync();
            using var reader = new StreamReader(readStream);
            var json = await reader.ReadToEndAsync();
            var loadedModules = _modulesContainer.LoadModulesInfo(json, out var errors);
            // Errors are joined one per line into a single message, but navigation still happens
            // with the modules that did load.
            if (errors.Any())
                _moduleTools.DialogService.ShowMessage("Ошибки при импорте модулей:\n" + string.Join("\n", errors));
            WeakReferenceMessenger.Default.Send(new MainViewChangeMessage(MainViewChangeMessage.Views.ImportModules, loadedModules));
        }
        catch (JsonException e)
        {
            // Malformed JSON is reported to the user without logging.
            _moduleTools.DialogService.ShowMessage("Неверный формат файла\n" + e.Message);
        }
        catch (Exception e)
        {
            // Any other failure, such as the file being unreadable, is both logged and shown.
            _moduleTools.LogErrorAndShowMessage(e, "Ошибка чтения файла\n" + e.Message);
        }
    }

    [RelayCommand]
    private void TcpServerConfiguration() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.TcpServerConfiguration);
}
