/*
 * View model that binds four enum selections to DeviceState and writes the resulting register to
 * the device. Each selection is an EnumElementInfo wrapper, and its generated change hook copies
 * the wrapped element into DeviceState. Only the output-current selection is also kept in sync in
 * the other direction, through a DynamicData subscription, because saved module data sets
 * DeviceState directly. AutoWrite attaches a PropertyChanged handler only while it is enabled, and
 * each state change then queues a throttled Write. GetData saves only the raw register value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData.Binding;
using TalneNex.Core;
using TalneNex.Core.Utils;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.Models;

namespace TalneNex.PL1U.ViewModels;

public partial class MainVM : ViewModelBase, IDisposable
{
    private readonly PL1UDevice _device;

    /// <summary>
    /// The attribute generates the public property and the partial On...Changed hook that is used
    /// below to push the choice into DeviceState.
    /// </summary>
    [ObservableProperty]
    private EnumElementInfo<OutputMultiplexerOperatingMode> _outputMultiplexerOperatingMode;

    [ObservableProperty]
    private EnumElementInfo<FpdAndCurrentSwitchesOperatingMode> _fpdAndCurrentSwitchesOperatingMode;

    [ObservableProperty]
    private EnumElementInfo<PreDividerFrequencyOperatingMode> _preDividerFrequencyOperatingMode;

    /// <summary>
    /// This is nullable because GetOrDefault may find no matching element; the hook at 207 ignores
    /// null.
    /// </summary>
    [ObservableProperty]
    private EnumElementInfo<OutputCurrentOfCurrentSwitch>? _outputCurrentOfCurrentSwitch;

    private bool _autoWrite;

    private readonly CompositeDisposable _disposable = new();

    private readonly WaitingThrottleDispatcher _autoWriteThrottleDispatcher = new(50);

    public MainVM(DeviceState deviceState, PL1UDevice device)
    {
        _device = device;
        DeviceState = deviceState;

        // These three selections are read from DeviceState only once, here; later direct changes
        // to those state values are not mirrored back.
        _outputMultiplexerOperatingMode = EnumHelper.Get<OutputMultiplexerOperatingMode>(DeviceState.OutputMultiplexerOperatingMode);
        _fpdAndCurrentSwitchesOperatingMode = EnumHelper.Get<FpdAndCurrentSwitchesOperatingMode>(DeviceState.FpdAndCurrentSwitchesOperatingMode);
        _preDividerFrequencyOperatingMode = EnumHelper.Get<PreDividerFrequencyOperatingMode>(DeviceState.PreDividerFrequencyOperatingMode);
        _outputCurrentOfCurrentSwitch = EnumHelper.GetOrDefault<OutputCurrentOfCurrentSwitch>(DeviceState.OutputCurrentOfCurrentSwitch);

        // Keep two way binding between this property and device state value because data from module
        // sets the device state value directly.
        DeviceState
            .WhenValueChanged(s => s.OutputCurrentOfCurrentSwitch)
            .Subscribe(v => OutputCurrentOfCurrentSwitch = EnumHelper.GetOrDefault<OutputCurrentOfCurrentSwitch>(v))
            .DisposeWith(_disposable);
    }

    public DeviceState DeviceState { get; }

    /// <summary>
    /// The full element lists for each enum are built once and shared by all instances.
    /// </summary>
    public static readonly EnumElementInfo<OutputMultiplexerOperatingMode>[] OutputMultiplexerOperatingModeElements = EnumHelper.Get<OutputMultiplexerOperatingMode>();
    public static readonly EnumElementInfo<FpdAndCurrentSwitchesOperatingMode>[] FpdAndCurrentSwitchesOperatingModeElements = EnumHelper.Get<FpdAndCurrentSwitchesOperatingMode>();
    public static readonly EnumElementInfo<PreDividerFrequencyOperatingMode>[] PreDividerFrequencyOperatingModeElements = EnumHelper.Get<PreDividerFrequencyOperatingMode>();
    public static readonly EnumElementInfo<OutputCurrentOfCurrentSwitch>[] OutputCurrentOfCurrentSwitchElements = EnumHelper.Get<OutputCurrentOfCurrentSwitch>();


    public bool AutoWrite
    {
        get => _autoWrite;
        set
        {
            if (_autoWrite == value)
            {
                return;
            }

            if (value)
            {
                // The handler is attached only while AutoWrite is on, so state changes made while
                // it is off send nothing.
                DeviceState.PropertyChanged += DeviceStateOnPropertyChanged;
                // Always attempt updating on turn-on.
                _autoWriteThrottleDispatcher.Throttle(Write);
            }
            else
            {
                DeviceState.PropertyChanged -= DeviceStateOnPropertyChanged;
            }

            // The flag is stored after the first write is queued and the subscription has changed.
            SetProperty(ref _autoWrite, value);
        }
    }

    /// <summary>
    /// This runs for every DeviceState property, including changes made by the selection hooks. So,
    /// with AutoWrite on, picking a new mode updates DeviceState, which then queues a write.
    /// </summary>
    private void DeviceStateOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // This can just target write() always since the inner simulator state object is
        // stable.
        _autoWriteThrottleDispatcher.Throttle(Write);
    }

    partial void OnOutputMultiplexerOperatingModeChanged(EnumElementInfo<OutputMultiplexerOperatingMode> value) => DeviceState.OutputMultiplexerOperatingMode = value.Element;

    partial void OnFpdAndCurrentSwitchesOperatingModeChanged(EnumElementInfo<FpdAndCurrentSwitchesOperatingMode> value) => DeviceState.FpdAndCurrentSwitchesOperatingMode = value.Element;

    partial void OnPreDividerFrequencyOperatingModeChanged(EnumElementInfo<PreDividerFrequencyOperatingMode> value) => DeviceState.PreDividerFrequencyOperatingMode = value.Element;

    /// <summary>
    /// This hook also runs when the subscription above sets the property from DeviceState. The
    /// value it writes back equals the current state element.
    /// </summary>
    partial void OnOutputCurrentOfCurrentSwitchChanged(EnumElementInfo<OutputCurrentOfCurrentSwitch>? value)
    {
        // Prevent changing the state to null.
        if (value is not null)
            DeviceState.OutputCurrentOfCurrentSwitch = value.Element;
    }


    [RelayCommand]
    private void Write()
    {
        _device.Write(DeviceState.ToRegister());
    }

    /// <summary>
    /// Unlike the block UI view model, the whole configuration is saved as one register value.
    /// </summary>
    public PL1UModuleData GetData() => new() { Register = DeviceState.ToRegister().Register };

    public void Dispose()
    {
        // This ends the WhenValueChanged subscription that mirrors the output current.
        _disposable.Dispose();
        _autoWriteThrottleDispatcher?.Dispose();

        // This unhooks the handler in case AutoWrite is still on at disposal.
        DeviceState.PropertyChanged -= DeviceStateOnPropertyChanged;
    }
}
