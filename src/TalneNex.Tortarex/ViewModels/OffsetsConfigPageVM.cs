/*
 * Lets the user add and remove entries in the shared DeviceState offset list, keeping at most
 * eight and numbering them by list position.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using DynamicData.Binding;
using TalneNex.Tortarex.Models;
using TalneNex.Core;


namespace TalneNex.Tortarex.ViewModels;

public partial class OffsetsConfigPageVM : DisposableViewModelBase
{
  #region Ctor

  public OffsetsConfigPageVM(DeviceState deviceState)
  {
    Offsets = deviceState.Offsets;
    // Re-evaluates AddOffsetCommand whenever Count changes; the subscription is disposed with the
    // view model.
    Offsets.WhenValueChanged(o => o.Count).Subscribe(v => AddOffsetCommand.NotifyCanExecuteChanged())
      .DisposeWith(Disposable);
  }

  #endregion

  #region Public properties

  public ObservableCollection<Offset> Offsets { get; }

  public bool CanAddOffset => Offsets.Count < 8;

  #endregion

  #region Commands

  [RelayCommand(CanExecute = nameof(CanAddOffset))]
  private void AddOffset()
  {
    // Numbers equal list positions, so the count is the next free number.
    var nextNumber = Offsets.Count;
    var newOffset = new Offset((byte)nextNumber);
    Offsets.Add(newOffset);
  }

  [RelayCommand]
  [SuppressMessage("ReSharper", "UnusedMember.Local")]
  private void DeleteOffset(Offset offset)
  {
    Offsets.Remove(offset);

    // Later entries shift down; deleting 1 from 0,1,2,3 leaves 0,2,3, renumbered to 0,1,2.
    for (int i = offset.Number; i < Offsets.Count; i++)
    {
      Offsets[i].Number = (byte)i; }
    }

  #endregion
}
