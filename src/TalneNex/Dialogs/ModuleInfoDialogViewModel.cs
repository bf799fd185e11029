/*
 * Backs a dialog for a single module: it shows a fixed palette of brushes, lets the user set or
 * clear the module's color, ask for the module's deletion, or toggle whether it is enabled. The
 * selection lives in a SelectableReadOnlyList wrapping the shared static palette, and the factory
 * supplies the modules container so callers pass only the module.
 */
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;
using TalneNex.Services;
using TalneNex.ViewModels;
using TalneNex.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace TalneNex.Dialogs
{
    public partial class ModuleInfoDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Stands for "no color": picking it clears Module.Color rather than storing this color.
        /// </summary>
        private static readonly ImmutableSolidColorBrush DefaultColor = new(Color.FromUInt32(0x00000000));

        public static ImmutableSolidColorBrush[] BrushesList { get; } =
        [
            DefaultColor,
            new ImmutableSolidColorBrush(Color.FromUInt32(0xDDFEC5BB)),
            new ImmutableSolidColorBrush(Color.FromUInt32(0xDDD8E2DC)),
            new ImmutableSolidColorBrush(Color.FromUInt32(0xDDFEC89A)),
            new ImmutableSolidColorBrush(Color.FromUInt32(0xDDFFE5D9)),
            new ImmutableSolidColorBrush(Color.FromUInt32(0xDDD8F3DC)),
            new ImmutableSolidColorBrush(Color.FromUInt32(0xDDF3C4FB)),
            new ImmutableSolidColorBrush(Color.FromUInt32(0xDDEAE4E9)),
            new ImmutableSolidColorBrush(Color.FromUInt32(0xDDB5C99A)),
            new ImmutableSolidColorBrush(Color.FromUInt32(0xDDF3D5B5))
        ];

        private readonly ModulesContainer _modulesContainer;

        public ModuleInfoDialogViewModel(Module module, ModulesContainer modulesContainer)
        {
            Module = module;
            _modulesContainer = modulesContainer;
            Brushes = new SelectableReadOnlyList<ImmutableSolidColorBrush>(BrushesList);
            // The match is by color value, so a stored color that is not in the palette yields
            // null from FirstOrDefault and leaves nothing selected.
            Brushes.SelectedItem = module.Color == null
                ? Brushes[0]
                : Brushes.FirstOrDefault(b => b.Value.Color == module.Color);
        }

        public Module Module { get; }
        public SelectableReadOnlyList<ImmutableSolidColorBrush> Brushes { get; }

        [RelayCommand]
        private void SelectColor(SelectableReadOnlyList<ImmutableSolidColorBrush>.Element element)
        {
            Brushes.SelectedItem = element;
            // The cast extracts the brush, and the comparison is against the shared DefaultColor
            // instance, so only the palette's first entry clears the color.
            if ((ImmutableSolidColorBrush)element == DefaultColor)
                Module.Color = null;
            else
                Module.Color = element.Value.Color;
        }

        [RelayCommand]
        private void Delete()
        {
            // The dialog deletes nothing itself; whoever receives the message does, and the dialog
            // then closes as successful.
            WeakReferenceMessenger.Default.Send(new DeleteModuleMessage(Module));
            CloseWithSuccess();
        }

        [RelayCommand]
        private void ToggleEnabled()
        {
            try
            {
                _modulesContainer.ToggleModuleEnabled(Module);
            }
            catch(Exception e)
            {
                // A successful toggle keeps the dialog open; only a failure closes it, passing the
                // exception on.
                CloseWithException(e);
            }
        }
    }

    public class ModuleInfoDialogViewModelFactory
    {
        private readonly ModulesContainer _modulesContainer;

        public ModuleInfoDialogViewModelFactory(ModulesContainer modulesContainer)
        {
            _modulesContainer = modulesContainer;
        }

        public ModuleInfoDialogViewModel CreateInstance(Module module) => new(module, _modulesContainer);
    }
}
