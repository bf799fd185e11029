/*
 * Connects the device state to the UI and sends register settings to the hardware. The constructor
 * hooks each of the four RegisterSettings so that a changed property is copied by name onto a
 * matching property of this view model, converted to an EnumElementInfo value where needed. Writes
 * go out on command for all registers, or, while AutoWrite is on, for only the register whose
 * segment changed, through a throttle dispatcher. Dispose detaches both kinds of handler.
 */
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RegisterFactoryLibrary.DataSegments;
using RegisterFactoryLibrary.RegisterSettings;
using TalneNex.Core;
using TalneNex.Core.Utils;
using TalneNex.SYNTV1.Device;
using TalneNex.SYNTV1.Models;

namespace TalneNex.SYNTV1.ViewModels;

public partial class MainVM : ViewModelBase, IDisposable
{
    private readonly SYNTV1Device _device;
    private readonly RegisterSettings _register0Settings;
    private readonly RegisterSettings _register1Settings;
    private readonly RegisterSettings _register2Settings;
    private readonly RegisterSettings _register3Settings;
    private readonly CompositeDisposable _disposable = new();
    /// <summary>
    /// One dispatcher, built with 50, serves both the full write queued on enabling AutoWrite and
    /// every per-segment write.
    /// </summary>
    private readonly WaitingThrottleDispatcher _autoWriteThrottleDispatcher = new(50);
    private List<RegisterSettings> _registerList;
    private bool _autoWrite;

    public MainVM(DeviceState deviceState, SYNTV1Device device)
    {
        _device = device;
        DeviceState = deviceState;

        _register0Settings = deviceState.Register0Settings;
        _register1Settings = deviceState.Register1Settings;
        _register2Settings = deviceState.Register2Settings;
        _register3Settings = deviceState.Register3Settings;

        // This order, 0 to 3, is the order in which the parameterless Write sends registers to the
        // device.
        _registerList =
        [
            _register0Settings,
            _register1Settings,
            _register2Settings,
            _register3Settings
        ];

        foreach (var registerSettings in _registerList)
            SubscribeToAllPropertyChanges(registerSettings, _disposable);
    }

    public DeviceState DeviceState { get; }

    public bool AutoWrite
    {
        get => _autoWrite;
        set
        {
            // Returning on an unchanged value keeps the handler from being attached twice to a
            // segment, which would run it twice per change.
            if (_autoWrite == value) return;

            switch (value)
            {
                case true:
                {
                    // Handlers go on the individual segments rather than the settings objects, so
                    // the sender identifies which register to write.
                    foreach (var segment in _registerList.SelectMany(r => r.Segments.Values))
                        segment.PropertyChanged += DeviceStateOnPropertyChanged;
                    // Turning AutoWrite on also queues one write of all four registers, so the
                    // device matches the current settings before any edit.
                    _autoWriteThrottleDispatcher.Throttle(Write);
                    break;
                }
                case false:
                {
                    foreach (var segment in _registerList.SelectMany(r => r.Segments.Values))
                        segment.PropertyChanged -= DeviceStateOnPropertyChanged;
                    break;
                }
            }

            SetProperty(ref _autoWrite, value);
        }
    }

    /// <summary>
    /// Only the register holding the segment that raised the change is written. The sender is
    /// always a segment of one of the four settings objects, because only those are subscribed.
    /// </summary>
    private void DeviceStateOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The owning register is looked up when the dispatcher runs the lambda. First throws if no
        // register's Segments contains the sender.
        _autoWriteThrottleDispatcher.Throttle(() =>
            Write(_registerList.First(r => r.Segments.ContainsValue((IDataSegment)sender!))));
    }

    private void SubscribeToAllPropertyChanges<T>(T source, CompositeDisposable disposables) where T : INotifyPropertyChanged
    {
        PropertyChangedEventHandler handler = (sender, args) =>
        {
            var propertyName = args.PropertyName;

            // A null name, as raised when all properties change at once, cannot be mapped and is
            // ignored.
            if (propertyName == null) return;

            // Matching is purely by name: both the view model's runtime type and the source must
            // expose a public property with that name, or the change is dropped.
            var destProperty = GetType().GetProperty(propertyName);
            var srcProperty = source.GetType().GetProperty(propertyName);

            if (destProperty == null || srcProperty == null) return;

            // Get the raw value from source
            var srcValue = srcProperty.GetValue(source);

            // Check if destination property type is a generic type
            if (destProperty.PropertyType.IsGenericType &&
                destProperty.PropertyType.GetGenericTypeDefinition() ==
                typeof(EnumElementInfo<>))
            {
                var enumType = destProperty.PropertyType.GetGenericArguments()[0];

                // The EnumHelper method is picked by its shape: generic, no parameters, returning
                // an array of EnumElementInfo. The first public match is used.
                var method = typeof(EnumHelper)
                    .GetMethods()
                    .FirstOrDefault(m => m.IsGenericMethod &&
                                         m.GetParameters().Length == 0 &&
                                         m.ReturnType.IsArray &&
                                         m.ReturnType.GetElementType()?.IsGenericType == true &&
                                         m.ReturnType.GetElementType()!
                                             .GetGenericTypeDefinition() ==
                                         typeof(EnumElementInfo<>));

                if (method == null) return;

                var genericMethod = method.MakeGenericMethod(enumType);
                var values = genericMethod.Invoke(null, null);

                // A method named Get is looked up on the returned value's runtime type and invoked
                // with the raw source value. If either is missing, null is assigned.
                var getMethod = values?.GetType().GetMethod("Get");
                var enumValue = getMethod?.Invoke(values, [srcValue]);

                destProperty.SetValue(this, enumValue);
            }
            else
            {
                destProperty.SetValue(this, srcValue);
            }
        };
        // Detached when the view model is disposed, so the settings no longer hold or update it.
        source.PropertyChanged += handler;
        disposables.Add(Disposable.Create(() => source.PropertyChanged -= handler));
    }

    /// <summary>
    /// The RelayCommand attribute has the toolkit generate a WriteCommand that calls this method.
    /// </summary>
    [RelayCommand]
    private void Write()
    {
        foreach (var registerSettings in _registerList)
            _device.Write(registerSettings.ToRegister());
    }

    private void Write(IRegisterSettings registerSettings)
    {
        _device.Write(registerSettings.ToRegister());
    }

    public SYNTV1ModuleData GetData()
    {
        // The returned data holds the same settings instances as DeviceState. The DeviceState
        // constructor clones them when this data is loaded back.
        return new SYNTV1ModuleData
        {
            Register0Settings = DeviceState.Register0Settings,
            Register1Settings = DeviceState.Register1Settings,
            Register2Settings = DeviceState.Register2Settings,
            Register3Settings = DeviceState.Register3Settings,
        };
    }

    public void Dispose()
    {
        _disposable.Dispose();
        _autoWriteThrottleDispatcher?.Dispose();

        // Segment handlers are removed whatever the current value of AutoWrite.
        foreach (var segment in _registerList.SelectMany(r => r.Segments.Values))
            segment.PropertyChanged -= DeviceStateOnPropertyChanged;
    }
}
