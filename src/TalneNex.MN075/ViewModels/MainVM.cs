/*
 * Sends five register settings to the device: all of them by the Write command, or only the
 * changed one while WriteOnChange is on. Both paths go through a 50 ms WaitingThrottleDispatcher,
 * so only the newest queued write runs, and it runs on the UI thread. It also feeds enum pickers:
 * static arrays list the described values, and seven selection properties copy the chosen Element
 * into the matching register field. The constructor seeds each selection from the current register
 * state. No address is sent before the register words.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TalneNex.Core;
using TalneNex.Core.Utils;
using TalneNex.MN075.Device;
using TalneNex.MN075.Models;

namespace TalneNex.MN075.ViewModels;

public partial class MainVM : ViewModelBase, IDisposable
{
    private readonly MN075Device _device;
    /// <summary>
    /// Each call waits the full 50 ms; a later call made during the wait replaces the queued write.
    /// </summary>
    private readonly WaitingThrottleDispatcher _writeOnChangeThrottleDispatcher = new(50);
    /// <summary>
    /// Registers 0 to 4 in order; the full Write sends them in this order.
    /// </summary>
    private readonly List<IRegisterSettings> _registerList;
    private bool _writeOnChange;

    /// <summary>
    /// The constructor seeds these from EnumHelper.Get, which returns an entry of the cached array.
    /// That array is the same one the matching *Elements field holds, so a picker can match the
    /// selection by reference.
    /// </summary>
    [ObservableProperty] private EnumElementInfo<ST> _selectedSt;
    [ObservableProperty] private EnumElementInfo<DT> _selectedDt;
    [ObservableProperty] private EnumElementInfo<PR> _selectedPr;
    [ObservableProperty] private EnumElementInfo<CUR> _selectedCur;
    [ObservableProperty] private EnumElementInfo<MX> _selectedMx;
    [ObservableProperty] private EnumElementInfo<OD> _selectedOd;
    [ObservableProperty] private EnumElementInfo<PFD> _selectedPfd;

    public MainVM(DeviceState deviceState, MN075Device device)
    {
        _device = device;
        DeviceState = deviceState;

        _registerList =
        [
            deviceState.Register0Settings,
            deviceState.Register1Settings,
            deviceState.Register2Settings,
            deviceState.Register3Settings,
            deviceState.Register4Settings
        ];

        // The backing fields are assigned directly, so the OnSelected...Changed methods do not run
        // during construction. Get throws if a register holds a value that no enum member defines.
        _selectedSt = EnumHelper.Get(deviceState.Register0Settings.StMode);
        _selectedDt = EnumHelper.Get(deviceState.Register0Settings.DtMode);
        _selectedPr = EnumHelper.Get(deviceState.Register0Settings.PrMode);
        _selectedCur = EnumHelper.Get(deviceState.Register1Settings.CurMode);
        _selectedMx = EnumHelper.Get(deviceState.Register3Settings.MxMode);
        _selectedOd = EnumHelper.Get(deviceState.Register3Settings.OdMode);
        _selectedPfd = EnumHelper.Get(deviceState.Register4Settings.PfdMode);
    }

    public DeviceState DeviceState { get; }

    /// <summary>
    /// Filled the first time MainVM is used, and shared by every instance through EnumHelper's
    /// cache.
    /// </summary>
    public static readonly EnumElementInfo<ST>[] StElements = EnumHelper.Get<ST>();
    public static readonly EnumElementInfo<DT>[] DtElements = EnumHelper.Get<DT>();
    public static readonly EnumElementInfo<PR>[] PrElements = EnumHelper.Get<PR>();
    public static readonly EnumElementInfo<CUR>[] CurElements = EnumHelper.Get<CUR>();
    public static readonly EnumElementInfo<MX>[] MxElements = EnumHelper.Get<MX>();
    public static readonly EnumElementInfo<OD>[] OdElements = EnumHelper.Get<OD>();
    public static readonly EnumElementInfo<PFD>[] PfdElements = EnumHelper.Get<PFD>();

    public bool WriteOnChange
    {
        get => _writeOnChange;
        set
        {
            // Returning on an unchanged value keeps a second true from subscribing the handlers
            // twice.
            if (_writeOnChange == value) return;

            // Casts each settings object to INotifyPropertyChanged; one that does not implement it
            // throws InvalidCastException here.
            foreach (INotifyPropertyChanged registerSettings in _registerList)
            {
                if (value) registerSettings.PropertyChanged += RegisterSettingsOnPropertyChanged;
                else registerSettings.PropertyChanged -= RegisterSettingsOnPropertyChanged;
            }
            // Enabling queues one full write, so the device first matches every register.
            if (value) _writeOnChangeThrottleDispatcher.Throttle(Write);

            SetProperty(ref _writeOnChange, value);
        }
    }

    /// <summary>
    /// Only the register whose settings raised the event is written.
    /// </summary>
    private void RegisterSettingsOnPropertyChanged(object? sender, PropertyChangedEventArgs e) =>
        _writeOnChangeThrottleDispatcher.Throttle(() => Write((IRegisterSettings)sender!));

    /// <summary>
    /// Runs only when the selection actually changes. The copy goes one way: a register field
    /// changed elsewhere does not update the selection here.
    /// </summary>
    partial void OnSelectedStChanged(EnumElementInfo<ST> value) => DeviceState.Register0Settings.StMode = value.Element;
    partial void OnSelectedDtChanged(EnumElementInfo<DT> value) => DeviceState.Register0Settings.DtMode = value.Element;
    partial void OnSelectedPrChanged(EnumElementInfo<PR> value) => DeviceState.Register0Settings.PrMode = value.Element;
    partial void OnSelectedCurChanged(EnumElementInfo<CUR> value) => DeviceState.Register1Settings.CurMode = value.Element;
    partial void OnSelectedMxChanged(EnumElementInfo<MX> value) => DeviceState.Register3Settings.MxMode = value.Element;
    partial void OnSelectedOdChanged(EnumElementInfo<OD> value) => DeviceState.Register3Settings.OdMode = value.Element;
    partial void OnSelectedPfdChanged(EnumElementInfo<PFD> value) => DeviceState.Register4Settings.PfdMode = value.Element;

    /// <summary>
    /// Sends all five registers, with no check of WriteOnChange.
    /// </summary>
    [RelayCommand]
    private void Write()
    {
        foreach (var registerSettings in _registerList)
            _device.Write(registerSettings.ToRegister());
    }

    private void Write(IRegisterSettings registerSettings) => _device.Write(registerSettings.ToRegister());

    public MN075ModuleData GetData() => new()
    {
        Register0Settings = DeviceState.Register0Settings,
        Register1Settings = DeviceState.Register1Settings,
        Register2Settings = DeviceState.Register2Settings,
        Register3Settings = DeviceState.Register3Settings,
        Register4Settings = DeviceState.Register4Settings
    };

    public void Dispose()
    {
        // Disposing the dispatcher first means any queued write finds it disposed and does
        // nothing.
        _writeOnChangeThrottleDispatcher.Dispose();

        // Runs even when WriteOnChange is off; removing a handler that was never added has no
        // effect.
        foreach (INotifyPropertyChanged registerSettings in _registerList)
            registerSettings.PropertyChanged -= RegisterSettingsOnPropertyChanged;
    }
}
