/*
 * Lets the user pick modules from the shared container and save them as an indented JSON file. The
 * constructor links the selection collection to the export command, so the command becomes
 * available once at least one module is selected. Export asks for a target file and has the
 * container turn the selection into a JSON element. It then serializes and writes that element and
 * switches the main view to module editing. Failures while opening or writing the file are logged
 * and shown instead of navigating.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;
using TalneNex.Services;
using TalneNex.Utils;

namespace TalneNex.ViewModels.Actions;

public partial class ExportModulesViewModel : ViewModelBase
{
    private readonly FilePickerSaveOptions _exportFilePickerOptions =
        new()
        {
            Title = "Экспорт модулей",
            DefaultExtension = "json",
            SuggestedFileName = "modules",
            ShowOverwritePrompt = true,
            FileTypeChoices =
            [
                new FilePickerFileType("json")
                {
                    MimeTypes = ["application/json"],
                    Patterns = ["*.json"]
                }
            ]
        };
    private readonly IStorageProvider _storageProvider;
    private readonly IModuleTools _moduleTools;
    private readonly ModulesContainer _modulesContainer;

    public ExportModulesViewModel(IStorageProvider storageProvider, IModuleTools moduleTools, ModulesContainer modulesContainer)
    {
        SelectedModules = [];
        _storageProvider = storageProvider;
        _moduleTools = moduleTools;
        _modulesContainer = modulesContainer;
        // Wraps the container's live collection, so modules added to or removed from the container
        // show up here directly.
        Modules = new ReadOnlyObservableCollection<Module>(modulesContainer.Modules);
        // Re-evaluates CanExport on every add or remove; for example, going from 0 to 1 selected
        // module enables the command.
        SelectedModules.CollectionChanged += (_, _) => ExportCommand.NotifyCanExecuteChanged();
    }
    
    public ReadOnlyObservableCollection<Module> Modules { get; }
    public ObservableCollection<Module> SelectedModules { get; }
    
    [RelayCommand]
    private void Back() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.SelectAction);
    
    [RelayCommand(CanExecute = nameof(CanExport))]
    private async Task Export()
    {
        var file = await _storageProvider.SaveFilePickerAsync(_exportFilePickerOptions);
        // A null file means the picker was dismissed, so nothing is exported.
        if (file is null) return;
        
        var jsonElement = _modulesContainer.ExportModules(SelectedModules);
       
        // Copies the shared options and only adds indentation, so the shared instance stays
        // unchanged.
        var json = JsonSerializer.Serialize(jsonElement, new JsonSerializerOptions(JsonOptionsConstants.Options)
        {
            WriteIndented = true,
        });

        try
        {
            await using var writeStream =  await file.OpenWriteAsync();
            writeStream.Write(Encoding.UTF8.GetBytes(json));
            // Navigation happens only after the write has succeeded.
            WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ModulesEdit);
        }
        catch (Exception e)
        {
            _moduleTools.LogErrorAndShowMessage(e, $"Ошибка сохранения файла\n{e.ToShortString()}");
        }
    }

    private bool CanExport => SelectedModules.Count > 0;
}
