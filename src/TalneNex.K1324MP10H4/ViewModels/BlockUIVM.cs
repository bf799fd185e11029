/*
 * Mirrors ten register settings objects from a shared DeviceState into bindable view-model
 * properties and sends them to the K1324MP10H4 device over SPI. The constructor copies every
 * register value once and then subscribes through reflection, so any later change on a settings
 * object updates the view-model property of the same name. Write pushes the address and all ten
 * registers in order; with AutoWrite on, each settings change instead sends only the changed
 * register through a throttle. When register 7 has ST_CONV set, a write starts two timers: one
 * polls register 9 for end of conversion and reads register 8, and the other stops polling after a
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Gpio;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TalneNex.Core;
using TalneNex.Core.Utils;
using TalneNex.K1324MP10H4.Device;
using TalneNex.K1324MP10H4.Models;
using System.Timers;

namespace TalneNex.K1324MP10H4.ViewModels;

public partial class BlockUIVM : ViewModelBase, IDisposable
{
    private readonly K1324MP10H4Device _device;
    private readonly Register0Settings _register0Settings;
    private readonly Register1Settings _register1Settings;
    private readonly Register2Settings _register2Settings;
    private readonly Register3Settings _register3Settings;
    private readonly Register4Settings _register4Settings;
    private readonly Register5Settings _register5Settings;
    private readonly Register6Settings _register6Settings;
    private readonly Register7Settings _register7Settings;
    private readonly Register8Settings _register8Settings;
    private readonly Register9Settings _register9Settings;

    /// <summary>
    /// Collects the unsubscribe actions created by SubscribeToAllPropertyChanges, so Dispose can
    /// detach every reflection handler in one call.
    /// </summary>
    private readonly CompositeDisposable _disposable = new();
    
    /// <summary>
    /// The index in this list equals the register number, because the constructor adds them in
    /// order 0 to 9; Check9Register depends on this when it uses entries 8 and 9.
    /// </summary>
    private List<IRegisterSettings> _registerList;
    
    [ObservableProperty] private string _hexWriteValue = "DEAD";
    [ObservableProperty] private string _hexReadValue = "BEEF";
    [ObservableProperty] private string _hexResponceValue = "";
    
    [ObservableProperty] private uint _adrValue;

    [ObservableProperty] private uint _dcoffiValue;
    [ObservableProperty] private uint _dcoffqValue;
    [ObservableProperty] private uint _phase_iValue;
    [ObservableProperty] private uint _phase_qValue;
    [ObservableProperty] private uint _amqValue;
    [ObservableProperty] private uint _amiValue;
    [ObservableProperty] private uint _linrselValue;
    [ObservableProperty] private uint _lincselValue;
    [ObservableProperty] private bool _biassdEnable;
    [ObservableProperty] private bool _vdetsdEnable;
    [ObservableProperty] private bool _clkenEnable;
    [ObservableProperty] private bool _ifmodeenEnable;
    [ObservableProperty] private bool _iqmodeenEnable;
    [ObservableProperty] private bool _lox2enEnable;
    [ObservableProperty] private bool _lox1enEnable;
    [ObservableProperty] private bool _phaseextEnable;
    [ObservableProperty] private bool _softresetEnable;
    [ObservableProperty] private bool _adcenEnable;
    [ObservableProperty] private bool _adcclkfreqselEnable;
    [ObservableProperty] private bool _stconvEnable;
    [ObservableProperty] private bool _vtempoutenEnable;
    [ObservableProperty] private bool _vdetoutenEnable;
    
    [ObservableProperty] private uint _adcoutValue;
    [ObservableProperty] private bool _adceocValue;
    
    
    
    
    private bool _autoWrite;
    /// <summary>
    /// The polling timer, running every 100 ms while a conversion is pending; it is stopped by
    /// Check9Register or by the timeout.
    /// </summary>
    private System.Timers.Timer? _checkTimer;
    /// <summary>
    /// The one-shot timeout timer; AutoReset is false, so each Start fires it once, 1000 ms later.
    /// </summary>
    private System.Timers.Timer? _timeoutTimer;
    
    private readonly WaitingThrottleDispatcher _autoWriteThrottleDispatcher = new(50);

    /// <summary>
    /// Reset when a conversion starts, and set when either the end flag is seen or the timeout
    /// fires.
    /// </summary>
    private ManualResetEvent resetEvent = new ManualResetEvent(false);
    
    public BlockUIVM
    (
        DeviceState deviceState,
        K1324MP10H4Device device
    )
    {
        _device = device;
        DeviceState = deviceState;
        
        _register0Settings = deviceState.Register0Settings;
        _register1Settings = deviceState.Register1Settings;
        _register2Settings = deviceState.Register2Settings;
        _register3Settings = deviceState.Register3Settings;
        _register4Settings = deviceState.Register4Settings;
        _register5Settings = deviceState.Register5Settings;
        _register6Settings = deviceState.Register6Settings;
        _register7Settings = deviceState.Register7Settings;
        _register8Settings = deviceState.Register8Settings;
        _register9Settings = deviceState.Register9Settings;
        
        _registerList = new List<IRegisterSettings>
        {
            _register0Settings,
            _register1Settings,
            _register2Settings,
            _register3Settings,
            _register4Settings,
            _register5Settings,
            _register6Settings,
            _register7Settings,
            _register8Settings,
            _register9Settings,
        };

        // Seeds each bound property from its register before subscribing, so the view starts in
        // step with DeviceState without needing a change event.
        DcoffiValue = DeviceState.Register0Settings.DcoffiValue;
        DcoffqValue = DeviceState.Register1Settings.DcoffqValue;
        
        Phase_iValue = DeviceState.Register2Settings.Phase_iValue;
        Phase_qValue = DeviceState.Register2Settings.Phase_qValue;

        AmqValue = DeviceState.Register3Settings.AmqValue;
        AmiValue = DeviceState.Register3Settings.AmiValue;
        
        LinrselValue = DeviceState.Register4Settings.LinrselValue;

        LincselValue = DeviceState.Register5Settings.LincselValue;

        BiassdEnable = DeviceState.Register6Settings.BiassdEnable;
        VdetsdEnable = DeviceState.Register6Settings.VdetsdEnable;
        ClkenEnable = DeviceState.Register6Settings.ClkenEnable;
        IfmodeenEnable = DeviceState.Register6Settings.IfmodeenEnable;
        IqmodeenEnable = DeviceState.Register6Settings.IqmodeenEnable;
        Lox2enEnable = DeviceState.Register6Settings.Lox2enEnable;
        Lox1enEnable = DeviceState.Register6Settings.Lox1enEnable;
        PhaseextEnable = DeviceState.Register6Settings.PhaseextEnable;

        SoftresetEnable = DeviceState.Register7Settings.SoftresetEnable;
        AdcenEnable = DeviceState.Register7Settings.AdcenEnable;
        AdcclkfreqselEnable = DeviceState.Register7Settings.AdcclkfreqselEnable;
        StconvEnable = DeviceState.Register7Settings.StconvEnable;
        VtempoutenEnable = DeviceState.Register7Settings.VtempoutenEnable;
        VdetoutenEnable = DeviceState.Register7Settings.VdetoutenEnable;
        
        AdcoutValue = DeviceState.Register8Settings.AdcoutValue;
        AdceocValue = DeviceState.Register9Settings.AdceocValue;
        
        // The cast to ObservableObject succeeds only while every settings type derives from it;
        // otherwise the foreach throws InvalidCastException.
        foreach (ObservableObject register in _registerList)
            SubscribeToAllPropertyChanges(register, _disposable);

        _checkTimer = new System.Timers.Timer(100);
        _checkTimer.Elapsed += Check9Register;
        _timeoutTimer = new System.Timers.Timer(1000) { AutoReset = false };
        _timeoutTimer.Elapsed += TimeoutCallback;
    }

    public DeviceState DeviceState { get; }
    
    public bool AutoWrite
    {
        get => _autoWrite;
        set
        {
            // Returning early on an unchanged value stops the same handler from being attached
            // twice, which would send each change twice.
            if (_autoWrite == value)
                return;

            if (value)
            {
                foreach (ObservableObject register in _registerList)
                    register.PropertyChanged += DeviceStateOnPropertyChanged;
                // Enabling sends a full Write at once, so the device matches all current settings
                // before per-register updates begin.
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
    /// The sender is the settings object that changed, so only that one register is written, not
    /// all ten.
    /// </summary>
    private void DeviceStateOnPropertyChanged(object? sender, PropertyChangedEventArgs e) =>
        _autoWriteThrottleDispatcher.Throttle(() => Write((IRegisterSettings)sender!));
    
    private void SubscribeToAllPropertyChanges<T>(T source, CompositeDisposable disposables)  where T : INotifyPropertyChanged
    {
        PropertyChangedEventHandler handler = (sender, args) =>
        {
            var propertyName = args.PropertyName;
            // A null name, which by convention means every property changed, is ignored rather
            // than copied.
            if (propertyName is null) return;

            // Получаем PropertyInfo для свойства и по имени в target и source
            var targetProperty = GetType().GetProperty(propertyName);
            // Properties are matched by name: for example, a DcoffiValue change on
            // Register0Settings is copied into this view model's DcoffiValue property.
            var sourceProperty = source.GetType().GetProperty(propertyName);

            // Names that exist on only one side are skipped, so settings properties with no bound
            // counterpart are ignored.
            if (targetProperty is not null && sourceProperty is not null)
            {
                // Проверяем, является ли тип целевого свойства EnumElementInfo<TEnum>
                var sourcePropertyValue = sourceProperty.GetValue(source);
                // EnumElementInfo targets cannot take the raw source value, so the value is first
                // converted through EnumHelper.
                if (targetProperty.PropertyType.IsGenericType && 
                    targetProperty.PropertyType.GetGenericTypeDefinition() == typeof(EnumElementInfo<>))
                {
                    // Если targetProperty является свойством типа EnumElementInfo<TEnum>,
                    // то мы получаем тип TEnum из типа свойства и используем EnumHelper.Get для обновления свойства.
                    var enumType = targetProperty.PropertyType.GetGenericArguments()[0];
                    
                    // Поиск метода GetValues<TEnum>, который соответствует нашему enumType
                    var getValuesMethod = typeof(EnumHelper).GetMethods()
                        .FirstOrDefault(m => m.IsGenericMethod 
                                             && m.GetParameters().Length == 0 
                                             && m.ReturnType.IsArray 
                                             && (m.ReturnType.GetElementType()?.IsGenericType ?? false) 
                                             && m.ReturnType.GetElementType().GetGenericTypeDefinition() == typeof(EnumElementInfo<>));

                    if (getValuesMethod is not null)
                    {
                        // Делаем метод конкретным для типа enumType
                        var specificGetValuesMethod = getValuesMethod.MakeGenericMethod(enumType);
            
                        // Получаем массив EnumElementInfo<TEnum>
                        var enumInfoArray = specificGetValuesMethod.Invoke(null, null);
            
                        // Теперь нужно найти нужное значение EnumElementInfo с помощью sourcePropertyValue
                        var getMethod = enumInfoArray?.GetType().GetMethod("Get");
                        // Looks up a public method named Get on the array's runtime type and calls
                        // it with the source value to find the matching element.
                        var enumInfo = getMethod?.Invoke(enumInfoArray, new[] { sourcePropertyValue });
                        
                        // Обновляем свойство target с помощью найденного значения
                        targetProperty.SetValue(this, enumInfo);
                    }
                }
                else
                {
                    // Если типы совпадают, обновляем targetProperty напрямую через рефлексию
                    targetProperty.SetValue(this, sourcePropertyValue);
                }
            }
        };
        // Detached when the view model is disposed, so the settings no longer hold or update it.
        source.PropertyChanged += handler;
        // Unsubscribing through the CompositeDisposable lets Dispose release these handlers
        // without tracking each one separately.
        disposables.Add(Disposable.Create(() => source.PropertyChanged -= handler));
    }

    

    [RelayCommand]
    private void Write()
    {
        // The address is sent before the registers, and then all ten are written in list order,
        // register 0 first.
        _device.SetAddress(AdrValue);
        
        foreach (var register in _registerList)
        {
            _device.Write(register.ToRegister());
        }

        // A write with ST_CONV set starts a conversion: poll register 9 until its end or the timeout.
        if (DeviceState.Register7Settings.StconvEnable)
        {
            // The end flag is cleared first; otherwise a true value left from the last conversion
            // would make Check9Register skip polling at once.
            DeviceState.Register9Settings.AdceocValue = false;
            resetEvent.Reset();
            // Both timers start together, so polling stops when the end flag is seen or when the
            // one-second timeout fires, whichever comes first.
            _timeoutTimer!.Start();
            _checkTimer!.Start();
        }
    }
    
    private void Check9Register(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Once the flag is true, later ticks do nothing until Write clears it again.
        if (!DeviceState.Register9Settings.AdceocValue)
        {
            _device.SetReadWriteMode(true);
            // The buffer holds one byte per two hex characters; for example, a six-character hex
            // string gives a three-byte buffer.
            Span<byte> readBytes = stackalloc byte[_device.GetBytesAsHexString(_registerList[9].ToRegister()).Length / 2];
            BinaryUtils.ConvertStringToByteSpan(_device.GetBytesAsHexString(_registerList[9].ToRegister())).CopyTo(readBytes);
            var writeBytes = BinaryUtils.ConvertStringToByteSpan(_device.GetBytesAsHexString(_registerList[9].ToRegister()));
            // A full-duplex transfer shifts the register 9 bytes out and fills readBytes with what
            // the chip returns in the same clock cycles.
            _device._spi.TransferFullDuplex(writeBytes, readBytes);

            // A zero in the last byte returned is taken as end of conversion.
            if (readBytes[readBytes.Length-1] == 0)
            {
                DeviceState.Register9Settings.AdceocValue = true;
            }
            // Read mode is switched back off before register 8 is read, so the Read call below
            // runs in normal mode.
            _device.SetReadWriteMode(false);
            
            // Once the flag is seen, polling stops, the ADC result is read from register 8 and the
            // event is signalled so that anything waiting on resetEvent is released.
            if (DeviceState.Register9Settings.AdceocValue)
            {
                _checkTimer.Stop();
                // The ADC result goes into Register8Settings, and the reflection handler then
                // copies it into AdcoutValue.
                DeviceState.Register8Settings.AdcoutValue = _device.Read(_registerList[8].ToRegister());
                resetEvent.Set();
            }
        }
    }
    
    private void TimeoutCallback(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Stops polling after one second even if the end flag never arrived, and sets the event so
        // nothing waits forever.
        _checkTimer.Stop();
        resetEvent.Set();
    }

    private void Write(IRegisterSettings registerSettings)
    {
        // Each single-register write sends the address first, as the full Write does.
        _device.SetAddress(AdrValue);
        _device.Write(registerSettings.ToRegister());
    }

    /// <summary>
    /// Gathers the current settings objects of all ten registers from DeviceState into one
    /// K1324MP10H4ModuleData.
    /// </summary>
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
        // The reflection subscriptions are removed first, so settings changes after this point no
        // longer reach the view model.
        _disposable.Dispose();
        _autoWriteThrottleDispatcher?.Dispose();
        _checkTimer?.Dispose();
        _timeoutTimer?.Dispose();

        // Also removes the AutoWrite handlers in case AutoWrite was still on; removing a handler
        // that was never added changes nothing.
        foreach (ObservableObject register in _registerList)
            register.PropertyChanged -= DeviceStateOnPropertyChanged;
    }
}
