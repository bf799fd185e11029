/*
 * Edits which GPIO pins an existing parallel module uses. The selected pins start as a copy of the
 * module's current pins and are held in an observable collection, and every change to it raises
 * the title and validity again. A selection model attached by the view limits how many pins can
 * stay selected. Save turns the collection into new options.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls.Selection;
using TalneNex.Core;
using TalneNex.Core.Devices;
using TalneNex.Core.Services;
using TalneNex.Services;

namespace TalneNex.ViewModels.ModuleConfiguration;

public class ParallelModuleConfigurationViewModel : ModuleConfigurationViewModel
{
    private ISelectionModel? _selectedPinsModel;
    
    public ParallelModuleConfigurationViewModel(Module module, ModulesContainer modulesContainer, IModuleTools moduleTools, IAvailableDevices availableDevices) : base(module, modulesContainer, moduleTools, availableDevices)
    {
        var options = (ParallelDeviceOptions)module.DeviceOptions;
        SelectedPins = new ObservableCollection<ParallelPin>(options.Pins);
        SelectedPins.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(SelectedPinsTitle));
            OnPropertyChanged(nameof(IsValid));
        };
    }

    public ObservableCollection<ParallelPin> SelectedPins { get; }
    public ImmutableArray<ParallelPin> ParallelPins => AvailableDevices.Gpio;

    public int RequiredPinsCount => Module.Info.ParallelPins;

    /// <summary>
    /// A required count of 0 means any non-empty selection is valid; otherwise the count must match
    /// exactly, so 3 of 4 is invalid.
    /// </summary>
    public bool IsValid => RequiredPinsCount == 0 ? SelectedPins.Count > 0 : SelectedPins.Count == RequiredPinsCount;

    /// <summary>
    /// With 4 pins required and GPIOs 5 and 7 chosen, this reads "Выбрано: 2/4 (5, 7)"; with no
    /// required count, the "/4" part is left out.
    /// </summary>
    public string SelectedPinsTitle =>
        $"Выбрано: {SelectedPins.Count}{(RequiredPinsCount != 0 ? $"/{RequiredPinsCount}" : "")}{(SelectedPins.Count > 0 ? $" ({string.Join(", ", SelectedPins.Select(p => p.Pin.Gpio))})" : "")}";
    
    public ISelectionModel? SelectedPinsModel
    {
        get => _selectedPinsModel;
        set
        {
            _selectedPinsModel = value;
            // Whenever the selection exceeds the required count, it deselects the indexes added in
            // this change, in order, and then falls back to the last selected index until the
            // count fits. For example, with 2 required and 2 selected, selecting a third pin drops
            // that new one again.
            SelectedPinsModel!.SelectionChanged += (_, args) =>
            {
                if (RequiredPinsCount == 0) return;
            
                var argsIndex = -1;
                while (SelectedPinsModel.Count > RequiredPinsCount)
                {
                    if ((argsIndex += 1) < args.SelectedIndexes.Count)
                        SelectedPinsModel.Deselect(args.SelectedIndexes[argsIndex]);
                    else
                        SelectedPinsModel.Deselect(SelectedPinsModel.SelectedIndexes.Last());
                }
            };
        }
    }

    protected override DeviceOptions GetDeviceOptions() => new ParallelDeviceOptions(SelectedPins.ToImmutableArray());
}
