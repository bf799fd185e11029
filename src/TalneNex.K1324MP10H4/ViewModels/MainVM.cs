/*
 * Sends the ten register settings in DeviceState to the device. Write sends all of them after
 * setting the address; while AutoWrite is on, a change to one settings object sends just that
 * register. Both paths set the address first and go through a WaitingThrottleDispatcher, so each
 * run waits 50 ms, runs on the UI thread, and only the newest queued action runs. ReadAfterWrite
 * writes everything, then reads register 8 back. Dispose drops any queued write and detaches the
 * change handlers.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TalneNex.Core;
using TalneNex.Core.Utils;
using TalneNex.K1324MP10H4.Device;
using TalneNex.K1324MP10H4.Models;

namespace TalneNex.K1324MP10H4.ViewModels;

public partial class MainVM : ViewModelBase, IDisposable
{
    private readonly K1324MP10H4Device _device;

    /// <summary>
    /// Holds the same settings objects that DeviceState exposes, so edits made through bindings
    /// raise the events AutoWrite listens to; ReadAfterWrite reads index 8.
    /// </summary>
    private readonly List<IRegisterSettings> _registerList;

    /// <summary>
    /// Passed to SetAddress before each full write and each single-register write.
    /// </summary>
    [ObservableProperty] private uint _adrValue;

    private bool _autoWrite;

    /// <summary>
    /// Each Throttle call waits the full 50 ms; a call made during that wait replaces the queued
    /// action instead of adding another.
    /// </summary>
    private readonly WaitingThrottleDispatcher _autoWriteThrottleDispatcher = new(50);

    public MainVM
    (
        DeviceState deviceState,
        K1324MP10H4Device device
    )
    {
        _device = device;
        DeviceState = deviceState;

        // The list position equals the register number.
        _registerList = new List<IRegisterSettings>
        {
            deviceState.Register0Settings,
            deviceState.Register1Settings,
            deviceState.Register2Settings,
            deviceState.Register3Settings,
            deviceState.Register4Settings,
            deviceState.Register5Settings,
            deviceState.Register6Settings,
            deviceState.Register7Settings,
            deviceState.Register8Settings,
            deviceState.Register9Settings,
        };
    }

    public DeviceState DeviceState { get; }

    public bool AutoWrite
    {
        get => _autoWrite;
        set
        {
            // Returning on an unchanged value keeps a second true from subscribing the handlers
            // twice.
            if (_autoWrite == value)
                return;

            if (value)
            {
                // The foreach casts each settings object to ObservableObject, so one that does not
                // derive from it throws InvalidCastException here.
                foreach (ObservableObject register in _registerList)
                    register.PropertyChanged += DeviceStateOnPropertyChanged;
                // Enabling queues one full write, so the device matches the current settings
                // before the per-register writes begin.
                _autoWriteThrottleDispatcher.Throttle(Write);
            }
            else
            {
                foreach (ObservableObject register in _registerList)
                    register.PropertyChanged -= DeviceStateOnPropertyChanged;
            }

            SetProperty(ref _autoWrite, value);
        }
    }

    /// <summary>
    /// The sender is the settings object that changed, and only its register is written.
    /// </summary>
    private void DeviceStateOnPropertyChanged(object? sender, PropertyChangedEventArgs e) =>
        _autoWriteThrottleDispatcher.Throttle(() => Write((IRegisterSettings)sender!));

    [RelayCommand]
    private void Write()
    {
        // The address goes out before the register words on every full write.
        _device.SetAddress(AdrValue);

        foreach (var register in _registerList)
        {
            _device.Write(register.ToRegister());
        }
    }

    /// <summary>
    /// Writes all registers, then reads register 8 (ADC_OUT) in read mode with a full-duplex
    /// transfer; the last byte returned becomes the ADC result.
    /// </summary>
    [RelayCommand]
    private void ReadAfterWrite()
    {
        Write();
        // The word built from register 8's settings is sent by Read, and the returned value is
        // stored as the ADC result.
        DeviceState.Register8Settings.AdcoutValue = _device.Read(_registerList[8].ToRegister());
    }

    /// <summary>
    /// Single-register path used by AutoWrite; it sets the address again because each queued write
    /// runs on its own.
    /// </summary>
    private void Write(IRegisterSettings registerSettings)
    {
        _device.SetAddress(AdrValue);
        _device.Write(registerSettings.ToRegister());
    }

    public K1324MP10H4ModuleData GetData() => new()
    {
        Register0Settings = DeviceState.Register0Settings,
        Register1Settings = DeviceState.Register1Settings,
        Register2Settings = DeviceState.Register2Settings,
        Register3Settings = DeviceState.Register3Settings,
        Register4Settings = DeviceState.Register4Settings,
        Register5Settings = DeviceState.Register5Settings,
        Register6Settings = DeviceState.Register6Settings,
        Register7Settings = DeviceState.Register7Settings,
        Register8Settings = DeviceState.Register8Settings,
        Register9Settings = DeviceState.Register9Settings
    };

    public void Dispose()
    {
        // Disposing the dispatcher first means a queued write finds it disposed and does nothing.
        _autoWriteThrottleDispatcher.Dispose();

        // Runs even when AutoWrite is off; removing a handler that was never added has no effect.
        foreach (ObservableObject register in _registerList)
            register.PropertyChanged -= DeviceStateOnPropertyChanged;
    }
}
