/*
 * Lists the modules that can be added and reports either the pick or a return to the edit view
 * through the default weak-reference messenger.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;
using TalneNex.Services;

namespace TalneNex.ViewModels;

public partial class ModuleAddViewModel : ViewModelBase
{
    public ModuleAddViewModel(ModulesContainer modulesContainer)
    {
        AvailableModules = modulesContainer.AvailableModules;
    }

    public ModuleInfo[] AvailableModules { get; }

    [RelayCommand]
    private void Back() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ModulesEdit);

    /// <summary>
    /// Generates SelectModuleCommand, whose command parameter must be the chosen ModuleInfo.
    /// </summary>
    [RelayCommand]
    private void SelectModule(ModuleInfo moduleInfo)
    {
        WeakReferenceMessenger.Default.Send(new AddModuleMessage(moduleInfo));
    }
}
