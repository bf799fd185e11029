/*
 * Backs the main modules page. It shows the container's own module collection, so modules added or
 * removed elsewhere appear in the tabs, and it offers commands to open the module editor, save and
 * quit.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Services;

namespace TalneNex.ViewModels;

/// <summary>
/// The main page: a tab per module with the module's own screen.
/// </summary>
public partial class ModulesViewModel(ModulesContainer modulesContainer, IDialogService dialogService) : ViewModelBase
{
    public ObservableCollection<Module> Modules { get; } = modulesContainer.Modules;

    /// <summary>
    /// Starts on the first module, or null when there are none.
    /// </summary>
    [ObservableProperty] private Module? _selectedTab = modulesContainer.Modules.FirstOrDefault();

    [RelayCommand]
    private void Configuration() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ModulesEdit);

    [RelayCommand]
    private void Save()
    {
        modulesContainer.SaveModules();
        dialogService.ShowMessage("Настройки и модули сохранены");
    }

    /// <summary>
    /// Shutdown is asked only of a classic desktop lifetime; under any other lifetime nothing
    /// happens.
    /// </summary>
    [RelayCommand]
    private void Exit() => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
}
