/*
 * Drives continuous measurement: TogglePower writes the stored channel, configuration, filter,
 * offset and gain registers to the device, then reads samples on a background task and posts
 * per-channel averages to Channel.Value on the UI thread. Three flags share the state: IsEnabled
 * covers setup and the run, IsReadingStopping lasts from the cancel request to the task's end, and
 * IsOpenConfigurationCalled holds a pending switch to the configuration view.
 * FinishContinuationFunction resets the device, clears the flags and performs that switch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Tortarex.Device;
using TalneNex.Tortarex.Models;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;


namespace TalneNex.Tortarex.ViewModels;

public partial class MainVM : ViewModelBase
{
  #region Private Fields

  private readonly ITortarexDevice _tortarexDevice;
  private readonly DeviceState _deviceState;
  private readonly GeneralAdcSettings _generalAdcSettings;
  private readonly IModuleTools _moduleTools;
  private readonly IMessenger _messenger;
  /// <summary>
  /// Replaced on each start; StopContinuousConversion cancels the token that was handed to
  /// GetContinuousData.
  /// </summary>
  private CancellationTokenSource _readingCancellationTokenSource = new();

  [ObservableProperty]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private bool _isEnabled;

  /// <summary>
  /// True from a stop request until FinishContinuationFunction runs; it disables TogglePower so no
  /// new run starts while the old one winds down.
  /// </summary>
  [ObservableProperty]
  [NotifyCanExecuteChangedFor(nameof(TogglePowerCommand))]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private bool _isReadingStopping;

  [ObservableProperty]
  [NotifyCanExecuteChangedFor(nameof(OpenConfigurationCommand))]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  private bool _isOpenConfigurationCalled;

  #endregion

  #region Ctor

  public MainVM(ITortarexDevice tortarexDevice, DeviceState deviceState, IMessenger messenger,
    IModuleTools moduleTools)
  {
    _tortarexDevice = tortarexDevice;
    _deviceState = deviceState;

    _generalAdcSettings = deviceState.General;
    Channels = deviceState.Channels;

    _messenger = messenger;
    _moduleTools = moduleTools;
  }

  #endregion

  #region Public properties

  public ObservableCollection<Channel> Channels { get; }

  public bool CanTogglePower => !IsReadingStopping;

  public bool CanOpenConfiguration => !IsOpenConfigurationCalled;

  #endregion

  #region Commands

  [RelayCommand(CanExecute = nameof(CanOpenConfiguration))]
  private void OpenConfiguration()
  {
    // With no run active the view switches at once; otherwise the switch waits for
    // FinishContinuationFunction, and the flag disables this command until then.
    if (!IsEnabled) { RouteToConfiguration(); }
    else
    {
      if (!IsReadingStopping) { StopContinuousConversion(); }

      IsOpenConfigurationCalled = true;
    }
  }

  [RelayCommand(CanExecute = nameof(CanTogglePower))]
  private void TogglePower()
  {
    if (IsEnabled) { StopContinuousConversion(); }
    else { StartContinuousConversion(); }
  }

  #endregion

  #region Public and private methods

  public void RouteToConfiguration() => _messenger.Send(MainViewChangeMessage.Config);

  private void StopContinuousConversion()
  {
    IsReadingStopping = true;
    _readingCancellationTokenSource.Cancel();
  }

  private void StartContinuousConversion()
  {
    try
    {
      IsEnabled = true;

      _readingCancellationTokenSource = new CancellationTokenSource();
      _tortarexDevice.Initialize(_generalAdcSettings.PowerMode);
      Thread.Sleep(6);

      foreach (var channel in Channels)
      {
        _tortarexDevice.SetChannel(channel.Number, channel.ToRegister());
        // A disabled channel shows zero rather than a reading left from an earlier run.
        if (!channel.Enable) { channel.Value = 0; }
      }

      Thread.Sleep(2);
      foreach (var configuration in _deviceState.Configurations)
      {
        _tortarexDevice.SetConfiguration(configuration.Number, configuration.ToRegister());
      }

      Thread.Sleep(2);
      foreach (var filter in _deviceState.Filters)
      {
        _tortarexDevice.SetFilter(filter.Number, filter.ToRegister());
      }

      Thread.Sleep(2);
      foreach (var offset in _deviceState.Offsets)
      {
        _tortarexDevice.SetOffset(offset.Number, offset.ToRegister());
      }

      Thread.Sleep(2);
      foreach (var gain in _deviceState.Gains)
      {
        if (!gain.IsUndefined) { _tortarexDevice.SetGain(gain.Number, gain.ToRegister()); }
      }

      Thread.Sleep(6);
    }
    catch (Exception e)
    {
      // A setup failure is reported, the reset sits in its own try so its failure is reported too,
      // and the return keeps the reading task from starting.
      _moduleTools.LogErrorAndShowMessage(e, e.ToShortString());

      try
      {
        _tortarexDevice.Reset();
      }
      catch (Exception es)
      {
        _moduleTools.LogErrorAndShowMessage(es, es.ToShortString());
      }

      IsEnabled = false;
      return;
    }

    var t = Task.Factory.StartNew(DoContinuousConversion);

    // The error handler runs only when the task faults, while the finish handler runs in every
    // case; both use the caller's synchronization context, so the flags are updated there.
    t.ContinueWith(HandleContinuationFunctionError, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted,
      TaskScheduler.FromCurrentSynchronizationContext());

    t.ContinueWith(FinishContinuationFunction, TaskScheduler.FromCurrentSynchronizationContext());
  }

  private void DoContinuousConversion()
  {
    var valByChannelNum = new Dictionary<byte, List<double>>();

    foreach (var ch in Channels) { valByChannelNum[ch.Number] = new List<double>(_generalAdcSettings.AverageBy); }

    var values = _tortarexDevice.GetContinuousData(_readingCancellationTokenSource.Token);

    foreach (var (_, value, status) in values)
    {
      var channelNumber = status.ActiveChannel;
      // Each sample is filed under the channel its status reports as active.
      var averageList = valByChannelNum[channelNumber];

      // Samples collect until AverageBy are held; the next sample for that channel then publishes
      // their mean and empties the list. With AverageBy 4, samples one to four are stored and the
      // fifth publishes the mean of those four.
      if (averageList.Count < _generalAdcSettings.AverageBy) { averageList.Add(value); }
      else
      {
        var channel = Channels.FirstOrDefault(c => c.Number == channelNumber);

        if (channel == null)
        {
          StopContinuousConversion();
          _moduleTools.DialogService.ShowMessage("Ошибка при получении измерений.");
          continue;
        }

        var average = averageList.Average();
        averageList.Clear();

        // Posted to the UI thread and rounded to five places, so 1.234567 becomes 1.23457.
        Dispatcher.UIThread.InvokeAsync(() => channel.Value = Math.Round(average, 5));
      }
    }
  }

  private void HandleContinuationFunctionError(Task t)
  {
    // Logs the first inner exception of the faulted task with no extra message text.
    _moduleTools.LogErrorAndShowMessage(t.Exception?.InnerException, null);
  }

  private void FinishContinuationFunction(Task c)
  {
    _tortarexDevice.TryReset();
    IsReadingStopping = false;
    IsEnabled = false;

    if (IsOpenConfigurationCalled)
    {
      IsOpenConfigurationCalled = false;
      RouteToConfiguration();
    }
  }

  #endregion
}
