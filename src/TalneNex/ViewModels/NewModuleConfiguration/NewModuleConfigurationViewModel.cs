/*
 * Base for screens that configure a new module of one type. Subclasses build the module in
 * CreateModule, with access to the module info, container, tools and available devices. The Add
 * command publishes the result as a ModuleCreatedMessage on the default weak-reference messenger.
 * Build failures are logged and shown instead of published, and Back returns to the module editing
 * screen.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;
using TalneNex.Services;

namespace TalneNex.ViewModels.NewModuleConfiguration
{
    public abstract partial class NewModuleConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Only stores the dependencies; derived classes read them through the properties when
        /// CreateModule runs.
        /// </summary>
        protected NewModuleConfigurationViewModel(ModuleInfo moduleInfo, ModulesContainer modulesContainer,
            IModuleTools moduleTools, IAvailableDevices availableDevices)
        {
            ModuleTools = moduleTools;
            AvailableDevices = availableDevices;
            ModuleInfo = moduleInfo;
            ModulesContainer = modulesContainer;
        }
        
        /// <summary>
        /// Информация о типе модуля.
        /// </summary>
        public ModuleInfo ModuleInfo { get; }
        
        /// <summary>
        /// Контейнер для модулей.
        /// </summary>
        protected ModulesContainer ModulesContainer { get; }
        
        /// <summary>
        /// Инструменты для модулей.
        /// </summary>
        protected IModuleTools ModuleTools { get; }
        
        /// <summary>
        /// Доступные устройства.
        /// </summary>
        protected IAvailableDevices AvailableDevices { get; }

        /// <summary>
        /// Создание модуля.
        /// </summary>
        /// <returns>Модуль.</returns>
        protected abstract Module CreateModule();
        
        /// <summary>
        /// Добавление модуля.
        /// </summary>
        [RelayCommand]
        private void Add()
        {
            // Any exception from a subclass's CreateModule is caught here. A failed build
            // therefore sends no message and does not escape the command.
            try
            {
                var module = CreateModule();
                WeakReferenceMessenger.Default.Send(new ModuleCreatedMessage(module));
            }
            catch (Exception e)
            {
                // The shown text is a fixed error heading followed by e.ToShortString() on a new
                // line.
                ModuleTools.LogErrorAndShowMessage(e, $"Ошибка создания модуля\n{e.ToShortString()}");
            }
        }

        /// <summary>
        /// Назад.
        /// </summary>
        [RelayCommand]
        private void Back() => WeakReferenceMessenger.Default.Send(MainViewChangeMessage.ModulesEdit);

    }
}
