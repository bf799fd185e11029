/*
 * Collects GPIO pins for a new parallel module and creates it. Every change to the selected pins
 * raises validity and the title again. A selection model attached by the view keeps at most the
 * required count selected. CreateModule builds options from the selection, creates the module in
 * the container and records the module on each chosen pin.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls.Selection;
using TalneNex.Core;
using TalneNex.Core.Devices;
using TalneNex.Core.Services;
using TalneNex.Services;

namespace TalneNex.ViewModels.NewModuleConfiguration;

public class NewParallelModuleConfigurationViewModel : NewModuleConfigurationViewModel
{
    public ObservableCollection<ParallelPin> SelectedPins { get; set; } = new();
    
    private ISelectionModel? _selectedPinsModel;
    
    public NewParallelModuleConfigurationViewModel(ModuleInfo moduleInfo, ModulesContainer modulesContainer, IModuleTools moduleTools, IAvailableDevices availableDevices) : base(moduleInfo, modulesContainer, moduleTools, availableDevices)
    {
        SelectedPins.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(SelectedPinsTitle));
            OnPropertyChanged(nameof(IsValid));
        };
    }

    public ImmutableArray<ParallelPin> ParallelPins => AvailableDevices.Gpio;

    public int RequiredPinsCount => ModuleInfo.ParallelPins;

    /// <summary>
    /// Zero required pins accepts any non-empty selection; otherwise, for example with 8 required,
    /// only exactly 8 selected pins is valid.
    /// </summary>
    public bool IsValid => RequiredPinsCount == 0 ? SelectedPins.Count > 0 : SelectedPins.Count == RequiredPinsCount;

    public string SelectedPinsTitle =>
        $"Выбрано: {SelectedPins.Count}{(RequiredPinsCount != 0 ? $"/{RequiredPinsCount}" : "")}{(SelectedPins.Count > 0 ? $" ({string.Join(", ", SelectedPins.Select(p => p.Pin.Gpio))})" : "")}";
    
    public ISelectionModel? SelectedPinsModel
    {
        get => _selectedPinsModel;
        set
        {
            _selectedPinsModel = value;
            // Trims an over-full selection by deselecting this change's new indexes first, then
            // the last selected one. Selecting 3 pins at once from none with 2 required drops the
            // first of those 3 and keeps 2.
            SelectedPinsModel!.SelectionChanged += (_, args)  =>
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

    protected override Module CreateModule()
    {
        var options = new ParallelDeviceOptions(SelectedPins.ToImmutableArray());
        var module = ModulesContainer.CreateModule(ModuleInfo, options);
        
        // Marks each pin as used by the new module once the module exists in the container.
        foreach (var pin in SelectedPins)
            pin.UsedBy.Add(module);
        
        return module;
    }
}
