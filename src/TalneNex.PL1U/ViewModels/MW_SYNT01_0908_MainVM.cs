/*
 * The view model binds a synthesizer module's settings to a shared DeviceState and sends them to a
 * PL1UDevice as a register image. Frequency divided by the reference divider factor gives the
 * comparison frequency, and that times the input divider factor gives the output frequency.
 * Setting an output goal derives the input divider factor and the pre-divider mode. Each
 * DeviceState change re-raises the dependent frequency notifications and, while AutoWrite is on,
 * queues a Write through the throttle dispatcher. GetData snapshots the values for saving, and the
 * constructor restores only Frequency and the goal from such a snapshot.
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

public partial class MW_SYNT01_0908_MainVM : ViewModelBase, IDisposable
{
    private readonly PL1UDevice _device;
    private readonly CompositeDisposable _disposable = [];

    /// <summary>
    /// Automatic writes go through this dispatcher instead of calling Write directly.
    /// </summary>
    private readonly WaitingThrottleDispatcher _autoWriteThrottleDispatcher = new(50);
    
    public DeviceState DeviceState { get; }

    /// <summary>
    /// Example: Frequency 100 with reference factor 10 gives 10. The division is done in double, so
    /// a zero factor yields Infinity rather than an exception.
    /// </summary>
    public double ComparisonFrequency => Frequency / DeviceState.ReferenceDividerDivisionFactor;
    
    public double OutputFrequency => ComparisonFrequency * DeviceState.InputFrequencyDivisionFactor;

    /// <summary>
    /// Changing Frequency raises change notifications for both derived frequencies too.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ComparisonFrequency), nameof(OutputFrequency))]
    private double _frequency;

    [ObservableProperty]
    private double _outputFrequencyGoal;

    [ObservableProperty]
    private EnumElementInfo<OutputMultiplexerOperatingMode> _outputMultiplexerOperatingMode;

    [ObservableProperty]
    private EnumElementInfo<PreDividerFrequencyOperatingMode> _preDividerFrequencyOperatingMode;

    public bool AutoWrite
    {
        get => _autoWrite;
        set
        {
            // Returning early keeps an unchanged value from queuing a write.
            if (_autoWrite == value) return;

            // Switching on queues one write of the full current state, so changes made while it
            // was off reach the device. Switching off queues nothing.
            if (value)
            {
                _autoWriteThrottleDispatcher.Throttle(Write);
            }

            SetProperty(ref _autoWrite, value, nameof(AutoWrite));
        }
    }
    private bool _autoWrite;

    public MW_SYNT01_0908_MainVM(
        DeviceState deviceState,
        PL1UDevice device,
        MW_SYNT01_0908_ModuleData? data)
    {
        _device = device;
        // The backing field is set directly, so construction raises no notification and queues no
        // write.
        _autoWrite = true;
        
        DeviceState = deviceState;
        // These are cleared before the handler is attached below, so they queue no write.
        DeviceState.Cp3Cs = false;
        DeviceState.Cp2Cm = false;
        DeviceState.Cp2Cs = false;
        DeviceState.Cp1Cs0 = false;
        DeviceState.Cp1Cs1 = false;

        // Assigning fields bypasses OnOutputFrequencyGoalChanged, so restoring a goal does not
        // recompute the divider factor.
        _frequency = data?.Frequency ?? 100;
        _outputFrequencyGoal = data?.OutputFrequencyGoal ?? 1000;
        _outputMultiplexerOperatingMode = EnumHelper.Get(DeviceState.OutputMultiplexerOperatingMode);
        _preDividerFrequencyOperatingMode = EnumHelper.Get(DeviceState.PreDividerFrequencyOperatingMode);

        DeviceState.PropertyChanged += DeviceStateOnPropertyChanged;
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
        else if (e.PropertyName == nameof(OutputFrequencyGoal))
        {
            OnPropertyChanged(nameof(OutputFrequency));
        }

        // Every DeviceState change queues a write, including properties not matched above.
        if (AutoWrite)
        {
            _autoWriteThrottleDispatcher.Throttle(Write);
        }
    }

    [RelayCommand]
    private void Write()
    {
        _device.Write(DeviceState.ToRegister());
    }

    partial void OnOutputFrequencyGoalChanged(double value)
    {
        // Example: a goal of 1005 with comparison frequency 10 gives 100.5, which the cast
        // truncates to 100, giving an output of 1000.
        var factor = value / ComparisonFrequency;
        DeviceState.InputFrequencyDivisionFactor = (ushort)factor;

        // OutputFrequency is read after the factor is set, so the mode follows the achieved
        // frequency: 1000 selects Under1000MHz, anything higher selects Under2000MHz.
        DeviceState.PreDividerFrequencyOperatingMode
            = OutputFrequency <= 1000
                ? Device.PreDividerFrequencyOperatingMode.Under1000MHz
                : Device.PreDividerFrequencyOperatingMode.Under2000MHz;

        // This keeps the bound selection in step; its change handler writes the same mode back to
        // DeviceState.
        PreDividerFrequencyOperatingMode = EnumHelper.Get(DeviceState.PreDividerFrequencyOperatingMode);
    }

    partial void OnOutputMultiplexerOperatingModeChanged(EnumElementInfo<OutputMultiplexerOperatingMode> value)
        => DeviceState.OutputMultiplexerOperatingMode = value.Element;

    partial void OnPreDividerFrequencyOperatingModeChanged(EnumElementInfo<PreDividerFrequencyOperatingMode> value)
        => DeviceState.PreDividerFrequencyOperatingMode = value.Element;

    /// <summary>
    /// Captures the current values so the constructor can later restore Frequency and the goal.
    /// </summary>
    public MW_SYNT01_0908_ModuleData GetData()
        => new()
        {
            Frequency = Frequency,
            OutputFrequencyGoal = OutputFrequencyGoal,
            InputFrequencyDivisionFactor = DeviceState.InputFrequencyDivisionFactor,
            ReferenceDividerDivisionFactor = DeviceState.ReferenceDividerDivisionFactor,
            CaptureDetectorDividerDivisionFactor = DeviceState.CaptureDetectorDividerDivisionFactor,
            OutputMultiplexerOperatingMode = DeviceState.OutputMultiplexerOperatingMode,
            CaptureDetectorOperatingMode = DeviceState.CaptureDetectorOperatingMode,
            MultiplexerEnable = DeviceState.MultiplexerEnable,
            PreDividerFrequencyOperatingMode = DeviceState.PreDividerFrequencyOperatingMode,
        };

    /// <summary>
    /// These static lists supply the choices for the selection bindings.
    /// </summary>
    public static readonly EnumElementInfo<OutputMultiplexerOperatingMode>[] OutputMultiplexerOperatingModeElements 
        = EnumHelper.Get<OutputMultiplexerOperatingMode>();

    public static readonly EnumElementInfo<PreDividerFrequencyOperatingMode>[] PreDividerFrequencyOperatingModeElements 
        = EnumHelper.Get<PreDividerFrequencyOperatingMode>();

    public void Dispose()
    {
        _disposable.Dispose();
        _autoWriteThrottleDispatcher?.Dispose();
        // Unhooking the handler stops later DeviceState changes from queuing writes through this
        // disposed instance.
        DeviceState.PropertyChanged -= DeviceStateOnPropertyChanged;
    }
}
