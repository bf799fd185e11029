/*
 * Drives the main window: which page it shows and which dialog covers that page. Navigation
 * arrives as messages on the default WeakReferenceMessenger, and each handler builds the next page
 * from the service provider. The add, delete and select messages also change the shared
 * ModulesContainer. When the modules finish loading, the container's property changes move the
 * window to the modules page and report any errors. Dialogs are stacked in the overlay by
 * ShowDialogAsync, which also serves the class's IDialogService role.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Dialogs;
using TalneNex.Services;
using TalneNex.ViewModels.Actions;
using TalneNex.ViewModels.ModuleConfiguration;
using TalneNex.ViewModels.NewModuleConfiguration;

namespace TalneNex.ViewModels;

/// <summary>
/// The window: the current page, chosen by the navigation messages, and the overlay in which
/// dialogs and messages are shown.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase, IDialogService
{
    private readonly IServiceProvider _services;

    [ObservableProperty] private object? _currentPage;
    [ObservableProperty] private ModulesContainer? _status;
    [ObservableProperty] private DialogViewModelBase? _overlay;
    [ObservableProperty] private Control? _overlayView;

    public MainWindowViewModel(IServiceProvider services, ISerialPortService serialPortService)
    {
        _services = services;
        IsBoardConnected = serialPortService.IsConnected;

        var messenger = WeakReferenceMessenger.Default;
        // Handlers receive the recipient as r instead of capturing this, so the weak registration
        // is not kept alive by its own lambdas.
        messenger.Register<MainWindowViewModel, MainViewChangeMessage>(this, (r, m) => r.CurrentPage = r.CreatePage(m));
        messenger.Register<MainWindowViewModel, EditModuleMessage>(this, (r, m) =>
            r.CurrentPage = r.Get<ModuleConfigurationViewModelFactory>().CreateInstance(m.Value));
        messenger.Register<MainWindowViewModel, AddModuleMessage>(this, (r, m) => r.CurrentPage = r.CreateNewModulePage(m.Value));
        messenger.Register<MainWindowViewModel, ModuleCreatedMessage>(this, (r, m) =>
        {
            // Status must be set before a module is created, because it is used here without a
            // check.
            r.Status!.Modules.Add(m.Value);
            r.CurrentPage = r.CreatePage(MainViewChangeMessage.ModulesEdit);
        });
        messenger.Register<MainWindowViewModel, DeleteModuleMessage>(this, (r, m) => r.Status!.Remove(m.Value));
        // Posted to the UI thread, so the page switch runs there even when the message is sent
        // from another thread.
        messenger.Register<MainWindowViewModel, SelectModuleMessage>(this, (r, m) => Dispatcher.UIThread.Post(() =>
        {
            var page = r.Get<ModulesViewModel>();
            page.SelectedTab = m.Value;
            r.CurrentPage = page;
        }));
    }

    public bool IsBoardConnected { get; }

    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>
    /// Because the pages are transient registrations, each navigation builds a new page.
    /// ImportModules needs its Argument to be a LoadedModule array; any other value fails the cast.
    /// </summary>
    private object CreatePage(MainViewChangeMessage message) => message.Value switch
    {
        MainViewChangeMessage.Views.Modules => Get<ModulesViewModel>(),
        MainViewChangeMessage.Views.ModulesEdit => Get<ModulesEditViewModel>(),
        MainViewChangeMessage.Views.ModuleAdd => Get<ModuleAddViewModel>(),
        MainViewChangeMessage.Views.SelectAction => Get<SelectActionViewModel>(),
        MainViewChangeMessage.Views.ExportModules => Get<ExportModulesViewModel>(),
        MainViewChangeMessage.Views.ImportModules => Get<ImportModulesViewModelFactory>().CreateInstance((LoadedModule[])message.Argument!),
        MainViewChangeMessage.Views.TcpServerConfiguration => Get<TcpServerConfigurationViewModel>(),
        _ => throw new ArgumentOutOfRangeException(nameof(message))
    };

    /// <summary>
    /// Each interface type gets its own view model, created with moduleInfo passed in and every
    /// other argument taken from the container.
    /// </summary>
    private object CreateNewModulePage(ModuleInfo moduleInfo) => moduleInfo.InterfaceType switch
    {
        InterfaceType.Spi => ActivatorUtilities.CreateInstance<NewSpiModuleConfigurationViewModel>(_services, moduleInfo),
        InterfaceType.I2C => ActivatorUtilities.CreateInstance<NewI2cModuleConfigurationViewModel>(_services, moduleInfo),
        InterfaceType.Parallel => ActivatorUtilities.CreateInstance<NewParallelModuleConfigurationViewModel>(_services, moduleInfo),
        _ => throw new NotSupportedException(moduleInfo.InterfaceType.ToString())
    };

    /// <summary>
    /// Once the modules are loaded, shows the modules page and any loading errors.
    /// </summary>
    partial void OnStatusChanged(ModulesContainer? value) => value!.PropertyChanged += OnStatusPropertyChanged;

    private void OnStatusPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A faulted load reports the inner exception's message and does not change the page.
        if (e.PropertyName == nameof(ModulesContainer.IsFaulted))
            ShowMessage("Ошибка загрузки модулей:\n" + Status!.Exception.InnerException?.Message);
        // Only a change of ModulesLoadingErrors switches to the modules page. Errors are shown
        // joined by blank lines, and with no errors no message appears.
        if (e.PropertyName != nameof(ModulesContainer.ModulesLoadingErrors)) return;
        CurrentPage = CreatePage(MainViewChangeMessage.Modules);
        if (Status!.ModulesLoadingErrors.Length > 0) ShowMessage(string.Join("\n\n", Status.ModulesLoadingErrors));
    }

    public Task ShowMessage(string text) =>
        ShowDialogAsync(new MessageDialogViewModel(text), CancellationToken.None);

    /// <summary>
    /// Shows the dialog over the page until it closes; a dialog shown meanwhile covers it and
    /// gives it back when it closes.
    /// </summary>
    public Task ShowDialogAsync(DialogViewModelBase dialog, CancellationToken cancellationToken) =>
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            // The current overlay is saved so it can be restored. Example: dialog A is open, B is
            // shown over it with A saved as previous, and when B closes, A returns.
            var (previous, previousView) = (Overlay, OverlayView);
            Overlay = dialog;
            OverlayView = new ViewLocator().Build(dialog);
            try
            {
                // Cancelling ends the wait with OperationCanceledException, which the returned
                // task carries. The finally still runs.
                await dialog.Result.WaitAsync(cancellationToken);
            }
            finally
            {
                // Only the dialog still on top restores the previous overlay. A dialog closed
                // while covered leaves the newer dialog in place.
                if (Overlay == dialog) (Overlay, OverlayView) = (previous, previousView);
            }
        });
}
