/*
 * Manages the device's shared channel list. Adding is allowed below 16 channels, deleting
 * renumbers the remaining channels, and adding or editing sends a ConfigPageChangeMessage naming
 * the channel.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DynamicData.Binding;
using TalneNex.Tortarex.Models;
using TalneNex.Core;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace TalneNex.Tortarex.ViewModels;

public partial class ChannelsConfigPageVM : DisposableViewModelBase
{
    private readonly IMessenger _messenger;

    public ChannelsConfigPageVM(DeviceState deviceState, IMessenger messenger)
    {
        _messenger = messenger;

        Channels = deviceState.Channels;

        // Fires at subscribe time and on each count change, so the add command's enabled state
        // tracks the limit; the subscription is disposed with the view model.
        Channels.WhenValueChanged(o => o.Count, true)
                .Subscribe(v => AddChannelCommand.NotifyCanExecuteChanged())
                .DisposeWith(Disposable);
    }

    public ObservableCollection<Channel> Channels { get; }

    public bool CanAddChannel
    {
        get => Channels.Count < 16;
    }

    [RelayCommand(CanExecute = nameof(CanAddChannel))]
    private void AddChannel()
    {
        var num = Channels.Count;
        // Channels are numbered by list position, so the new one takes the current count: with
        // channels 0, 1 and 2 it becomes channel 3.
        var ch = new Channel((byte)num);
        Channels.Add(ch);

        _messenger.Send(new ConfigPageChangeMessage(ch));
    }

    [RelayCommand]
    private void EditChannel(Channel channel) => _messenger.Send(new ConfigPageChangeMessage(channel));

    [RelayCommand]
    private void DeleteChannel(Channel channel)
    {
        Channels.Remove(channel);
        // Starts at the removed channel's old number. Deleting channel 1 of 0..3 moves channels 2
        // and 3 to positions 1 and 2, and they are renumbered 1 and 2.
        for (int i = channel.Number; i < Channels.Count; i++)
            Channels[i].Number = (byte)i;
    }
}
