/*
 * List page over the device state's filter collection. It numbers new filters by the current
 * count, renumbers them after a delete, and sends a message that opens the edit page.
 */
namespace TalneNex.Tortarex.ViewModels;

using System;
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Core;
using DynamicData.Binding;

using Models;

public partial class FiltersConfigPageVM : DisposableViewModelBase
{
    private readonly IMessenger _messenger;

    public FiltersConfigPageVM(DeviceState deviceState, IMessenger messenger)
    {
        _messenger = messenger;

        Filters = deviceState.Filters;
        // Re-evaluates CanAddFilter whenever the count changes; the subscription ends when the
        // view model is disposed.
        Filters.WhenValueChanged(c => c.Count).Subscribe(_ => AddFilterCommand.NotifyCanExecuteChanged()).DisposeWith(Disposable);
    }

    public ObservableCollection<Filter> Filters { get; }

    /// <summary>
    /// Caps the list at eight filters, which also keeps the byte cast in AddFilter in range.
    /// </summary>
    public bool CanAddFilter => Filters.Count < 8;

    [RelayCommand(CanExecute = "CanAddFilter")]
    private void AddFilter()
    {
        var number = Filters.Count;
        var filter = new Filter((byte)number);

        Filters.Add(filter);
        _messenger.Send(new ConfigPageChangeMessage(filter));
    }

    [RelayCommand]
    public void EditFilter(Filter filter) => _messenger.Send(new ConfigPageChangeMessage(filter));

    [RelayCommand]
    private void DeleteFilter(Filter filter)
    {
        Filters.Remove(filter);

        // Renumbers from the removed slot onward. With numbers 0,1,2,3, deleting 1 leaves three
        // filters, and the loop sets Filters[1] to 1 and Filters[2] to 2.
        for (var i = filter.Number; i < Filters.Count; i++)
            Filters[i].Number = (byte)i;
    }
}
