/*
 * Manages the device's shared configuration list, capped at 8 entries. Adding creates a
 * configuration numbered by the current count and sends a ConfigPageChangeMessage for it. Editing
 * sends the same message, and deleting renumbers the entries after the removed one.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DynamicData.Binding;
using TalneNex.Tortarex.Models;
using TalneNex.Core;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;

namespace TalneNex.Tortarex.ViewModels;

public partial class ConfigurationsConfigPageVM : DisposableViewModelBase
{
    private readonly IMessenger _messenger;

    public ConfigurationsConfigPageVM(DeviceState deviceState, IMessenger messenger)
    {
        _messenger = messenger;

        Configurations = deviceState.Configurations;

        // Emits once on subscribe and on each count change, refreshing the add command's
        // CanExecute so that it disables at 8 entries.
        Configurations.WhenValueChanged(o => o.Count, true)
                      .Subscribe(v => AddConfigurationCommand.NotifyCanExecuteChanged())
                      .DisposeWith(Disposable);
    }

    public ObservableCollection<Configuration> Configurations { get; }

    public bool CanAddConfiguration
    {
        get => Configurations.Count < 8;
    }

    [RelayCommand]
    public void EditConfiguration(Configuration configuration) => _messenger.Send(new ConfigPageChangeMessage(configuration));

    [RelayCommand(CanExecute = nameof(CanAddConfiguration))]
    private void AddConfiguration()
    {
        var num = Configurations.Count;
        var configuration = new Configuration((byte)num);
        Configurations.Add(configuration);

        _messenger.Send(new ConfigPageChangeMessage(configuration));
    }

    [RelayCommand]
    private void DeleteConfiguration(Configuration configuration)
    {
        Configurations.Remove(configuration);
        // Numbers match list positions, so each entry from the removed one's number onward takes
        // its new index: removing 0 from 0..2 renumbers the rest to 0 and 1.
        for (int i = configuration.Number; i < Configurations.Count; i++)
            Configurations[i].Number = (byte)i;
    }
}
