/*
 * View model that shows a frequency together with two frequencies derived from the divider factors
 * in DeviceState, and sends DeviceState's register to the device on command or automatically. The
 * constructor takes its starting frequency from saved module data and subscribes to DeviceState
 * changes for the view model's whole lifetime. The handler refreshes the derived values and, while
 * AutoWrite is on, queues a write through the throttle dispatcher. GetData captures the frequency
 * and both factors for saving, and Dispose unhooks the handler.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TalneNex.Core;
using TalneNex.Core.Utils;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.Models;

namespace TalneNex.PL1U.ViewModels;

public partial class BlockUiMainVM : ViewModelBase, IDisposable
{
    private readonly PL1UDevice _device;

    /// <summary>
    /// Both derived properties depend on Frequency, so each set of Frequency also notifies them.
    /// Frequency is not part of DeviceState, so changing it never triggers an automatic write.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ComparisonFrequency), nameof(OutputFrequency))]
    private double _frequency;

    private bool _autoWrite;

    private readonly CompositeDisposable _disposable = new();

    private readonly WaitingThrottleDispatcher _autoWriteThrottleDispatcher = new(50);

    // Constructor expects saved config data from module.
    public BlockUiMainVM(DeviceState deviceState, PL1UDevice device, PL1UBlockUiModuleData? data)
    {
        _device = device;
        DeviceState = deviceState;

        // If there is no saved data, or it has no frequency, the default is 100. The field is set
        // directly, so no change notification is raised during construction.
        _frequency = data?.Frequency ?? 100;
        DeviceState.PropertyChanged += DeviceStateOnPropertyChanged;
    }

    public DeviceState DeviceState { get; }

    /// <summary>
    /// For example, a Frequency of 100 with ReferenceDividerDivisionFactor 4 gives 25. With
    /// InputFrequencyDivisionFactor 8, OutputFrequency is then 200.
    /// </summary>
    public double ComparisonFrequency => Frequency / DeviceState.ReferenceDividerDivisionFactor;

    public double OutputFrequency => ComparisonFrequency * DeviceState.InputFrequencyDivisionFactor;

    public bool AutoWrite
    {
        get => _autoWrite;
        set
        {
            // Setting the same value again returns early, so it queues no extra write.
            if (_autoWrite == value)
            {
                return;
            }

            if (value)
            {
                // Always attempt updating on turn-on.
                _autoWriteThrottleDispatcher.Throttle(Write);
            }

            SetProperty(ref _autoWrite, value);
        }
    }
    
    private void DeviceStateOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DeviceState.ReferenceDividerDivisionFactor))
        {
            OnPropertyChanged(nameof(ComparisonFrequency));
            OnPropertyChanged(nameof(OutputFrequency));
        }
        else if (e.PropertyName == nameof(DeviceState.InputFrequencyDivisionFactor))
        {
            OnPropertyChanged(nameof(OutputFrequency));
        }

        // Any DeviceState property change queues a write here, not only the two factors handled
        // above.
        if (AutoWrite)
        {
            // This can just target write() always since the inner simulator state object is
            // stable.
            _autoWriteThrottleDispatcher.Throttle(Write);
        }
    }

    /// <summary>
    /// The generated command lets the view trigger a manual write.
    /// </summary>
    [RelayCommand]
    private void Write()
    {
        _device.Write(DeviceState.ToRegister());
    }

    public PL1UBlockUiModuleData GetData() =>
        new()
        {
            Frequency = Frequency,
            InputFrequencyDivisionFactor = DeviceState.InputFrequencyDivisionFactor,
            ReferenceDividerDivisionFactor = DeviceState.ReferenceDividerDivisionFactor,
        };

    public void Dispose()
    {
        _disposable.Dispose();
        // The event is unsubscribed here because the constructor subscribed unconditionally.
        _autoWriteThrottleDispatcher?.Dispose();

        DeviceState.PropertyChanged -= DeviceStateOnPropertyChanged;
    }
}
