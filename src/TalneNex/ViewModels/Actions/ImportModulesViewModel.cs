/*
 * Lets the user choose among modules read from a file and adds the chosen ones to the shared
 * module container. SelectedModules is filled by the view and controls whether Import can run.
 * Import creates modules from the selection, appends them, and switches to module editing, while
 * Back returns to action selection.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Services;
using DynamicData;

namespace TalneNex.ViewModels.Actions;

public partial class ImportModulesViewModel : ViewModelBase
{
    private readonly IModuleTools _moduleTools;
    private readonly ModulesContainer _modulesContainer;

    public ObservableCollection<LoadedModule> SelectedModules { get; } = [];

    public ImportModulesViewModel(IModuleTools moduleTools, ModulesContainer modulesContainer, LoadedModule[] loadedModules)
    {
        LoadedModules = loadedModules;
        _moduleTools = moduleTools;
        _modulesContainer = modulesContainer;
        // Every change to the selection re-evaluates CanImport, so the import command is enabled
        // only while at least one module is chosen.
        SelectedModules.CollectionChanged += (_, _) => ImportCommand.NotifyCanExecuteChanged();
    }

    public LoadedModule[] LoadedModules { get; }

    [RelayCommand]
    private void Back() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.SelectAction);

    [RelayCommand(CanExecute = nameof(CanImport))]
    private void Import()
    {
        var modules = _modulesContainer.CreateModules(SelectedModules);
        _modulesContainer.Modules.AddRange(modules);
        WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ModulesEdit);
    }

    private bool CanImport => SelectedModules.Count > 0;
}
