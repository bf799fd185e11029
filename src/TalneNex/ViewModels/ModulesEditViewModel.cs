/*
 * Backs the module list editing screen. It exposes the container's own module collection, turns
 * navigation commands into messages on the default weak-reference messenger, and saves modules
 * through the container. Opening a module's info dialog cancels any earlier one through a shared
 * token source field. A faulted dialog is logged, reported and shown again.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Dialogs;
using TalneNex.Services;

namespace TalneNex.ViewModels
{
    public partial class ModulesEditViewModel : ViewModelBase
    {
        #region Поля

        private readonly ModulesContainer _modulesContainer;
        private readonly IDialogService _dialogService;
        private readonly IExceptionsLogger _exceptionsLogger;
        private readonly ModuleInfoDialogViewModelFactory _moduleInfoDialogViewModelFactory;

        #endregion
      
        #region Свойства
        
        /// <summary>
        /// Модули.
        /// </summary>
        public ObservableCollection<Module> Modules { get; }
        
        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор.
        /// </summary>
        public ModulesEditViewModel(ModulesContainer modulesContainer,
            IDialogService dialogService,
            IExceptionsLogger exceptionsLogger,
            ModuleInfoDialogViewModelFactory moduleInfoDialogViewModelFactory)
        {
            _modulesContainer = modulesContainer;
            _dialogService = dialogService;
            _exceptionsLogger = exceptionsLogger;
            _moduleInfoDialogViewModelFactory = moduleInfoDialogViewModelFactory;
            // This is the same collection instance the container holds, so changes made through
            // the container appear in the bound list without copying.
            Modules = modulesContainer.Modules;
        }

        #endregion

        #region Команды
        
        /// <summary>
        /// Вернуться на главную страницу.
        /// </summary>
        [RelayCommand]
        private void Back() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.Modules);
        
        /// <summary>
        /// Добавить новый модуль.
        /// </summary>
        [RelayCommand]
        private void AddModule() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ModuleAdd);
        
        /// <summary>
        /// Перейти к выбору действия.
        /// </summary>
        [RelayCommand]
        private void Actions() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.SelectAction);
        
        /// <summary>
        /// Редактировать модуль.
        /// </summary>
        [RelayCommand]
        private void EditModule(Module module)
        {
            // The other navigation commands send a fixed MainViewChangeMessage value, but this one
            // wraps the chosen module in its own message.
            WeakReferenceMessenger.Default.Send(new EditModuleMessage(module));
        }

        /// <summary>
        /// Holds the token source of the info dialog most recently opened. It is replaced on each
        /// OpenModuleInfo call and set back to null after a dialog finishes without fault.
        /// </summary>
        private System.Threading.CancellationTokenSource? _moduleDialogCancellationTokenSource = null;
        
        /// <summary>
        /// Показать информацию о модуле.
        /// </summary>
        [RelayCommand]
        private void OpenModuleInfo(Module module)
        {
            // Cancel comes before Dispose so a dialog still holding the old token sees it
            // cancelled. The new source then belongs only to this call.
            _moduleDialogCancellationTokenSource?.Cancel();
            _moduleDialogCancellationTokenSource?.Dispose();
            _moduleDialogCancellationTokenSource = new System.Threading.CancellationTokenSource();

            var ct = _moduleDialogCancellationTokenSource.Token;
            var dialog = _moduleInfoDialogViewModelFactory.CreateInstance(module);

            // This is a local function so the same dialog view model can be shown again after an
            // error. The continuation is tied to ct, so it is not scheduled once a later call
            // cancels that token.
            Task ShowDialog() => _dialogService.ShowDialogAsync(dialog, ct).ContinueWith(t =>
            {
                if (t.IsFaulted == false)
                {
                    _moduleDialogCancellationTokenSource.Dispose();
                    _moduleDialogCancellationTokenSource = null;
                }
                else
                {
                    // On fault, the inner exception is logged and its message shown. When that
                    // message task ends, ShowDialog runs again with the same dialog and token,
                    // repeating until the dialog completes without fault.
                    _exceptionsLogger.Log(t.Exception?.InnerException);
                
                    _dialogService.ShowMessage($"Ошибка\n{t.Exception?.InnerException?.Message}")
                        .ContinueWith(b => ShowDialog());   
                }
            }, ct);

            // The task is not awaited, so the command returns at once and the continuation handles
            // completion.
            ShowDialog();
        }

        /// <summary>
        /// Сохранить настройки и модули.
        /// </summary>
        [RelayCommand]
        private void Save()
        {
            // Saving runs before the confirmation is shown, and the message task is not awaited.
            _modulesContainer.SaveModules();
            _dialogService.ShowMessage("Настройки и модули сохранены");
        }
        
        #endregion
    }
    
    /// <summary>
    /// Перейти к редактированию модуля.
    /// </summary>
    public sealed class SelectModuleMessage(Module module) : ValueChangedMessage<Module>(module)
    {
    }
}
