/*
 * Keeps a number, a list of per-pin states and a parallel GPIO device in step for a bound view.
 * Setting Number rewrites the pin list, and editing a pin recomputes Number. The
 * _pinsStateChanging flag stops these two paths from feeding back into each other while one of
 * them is partway through. Writes happen on demand or, with AutoWrite, through a throttle on each
 * Number assignment. Reads happen on demand or from a timer posted to the UI thread, and
 * WrittenNumber lets PinsWritten show whether the device holds the current Number.
 */
using System.ComponentModel;
using System.Device.Gpio;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Core;
using TalneNex.Core.Devices;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;

namespace TalneNex.GenericGpio;

public class GenericGpioVM : ViewModelBase, IDisposable
{
    private readonly IParallelDeviceWrapper _parallelDevice;
    private readonly IModuleTools _moduleTools;
    private uint _number;
    private ThrottleDispatcher? _autoWriteThrottleDispatcher;
    private bool _autoWrite;
    private System.Threading.Timer? _autoReadTimer;
    private bool _autoRead;
    private bool _pinsStateChanging = false;
    private int _autoWriteMaxRate = 10;
    private int _autoReadRate = 100;

    public GenericGpioVM(IParallelDeviceWrapper parallelDevice, IModuleTools moduleTools, GenericGpioModuleData? data = null)
    {
        _parallelDevice = parallelDevice;
        _moduleTools = moduleTools;
        PinCount = parallelDevice.Pins.Length;
        // With 3 pins MaxNumber is 2^3 - 1 = 7, so a saved Number such as 9 is replaced by 0
        // below.
        MaxNumber = (uint)Math.Pow(2, PinCount) - 1;

        uint number = (data?.Number ?? 0) > MaxNumber ? 0 : (data?.Number ?? 0);
        _number = number;

        // The list is reversed so the first entry is the most significant bit: with pins A,B,C and
        // number 1, A is set and shown last with Index 0.
        var pinsState = (number == 0 ? 
            parallelDevice.Options.Pins.Reverse().Select((p, i) => new PinState
            {
                Pin = p,
                State = false,
                Index = PinCount - 1 - i
            }) : 
            parallelDevice.Options.Pins.Reverse().Select((p, i) => new PinState
            {
                Pin = p,
                State = (number & (1 << (PinCount - 1 - i))) > 0,
                Index = PinCount - 1 - i
            }))
            .ToList();

        // Adding and removing entries is turned off for binding. State changes on an item still
        // raise ListChanged, because BindingList listens to each item's property notifications.
        PinsState = new BindingList<PinState>(pinsState)
        {
            AllowNew = false,
            AllowRemove = false,
            AllowEdit = false
        };

        PinsState.ListChanged += (_, _) => PinsStateChanged();

        if (data != null)
        {
            // AutoWrite is set before AutoWriteMaxRate, so its throttle is first built with the
            // default rate of 10 and then rebuilt by the rate setter.
            AutoWrite = data.AutoWrite;
            AutoWriteMaxRate = data.AutoWriteMaxRate;
            AutoReadRate = data.AutoReadRate;
        }
    }

    private void PinsStateChanged()
    {
        // Skips recomputing while NumberChanged or ReadParallel is filling the list, since a
        // half-updated list would give a wrong Number.
        if (_pinsStateChanging) return;

        // With 3 pins and list States [true, false, true], entry 2 gives bit 0 = 1, entry 1 gives
        // bit 1 = 0 and entry 0 gives bit 2 = 4, so number is 5.
        uint number = 0u;
        for (int i = 0; i < PinCount; i++)
        {
            uint number_bit = (uint)(PinsState[PinCount - 1 - i].State ? 1 : 0) << i;
            number |= number_bit;
        }

        // The equality check ends the cycle, because setting Number runs NumberChanged, which
        // calls back here.
        if (Number != number)
        {
            Number = number;
        }
    }

    private void NumberChanged()
    {
        _pinsStateChanging = true;
        for (int i = 0; i < PinCount; i++)
        {
            PinsState[PinCount - 1 - i].State = (Number & (1 << i)) > 0;
        }
        _pinsStateChanging = false;
        // The list now matches Number, so this normally finds no difference and sets nothing.
        PinsStateChanged();

        if (AutoWrite)
        {
            // The dispatcher is not null here because the AutoWrite setter creates it whenever
            // AutoWrite becomes true.
            _autoWriteThrottleDispatcher!.Throttle(() =>
            {
                WriteParallel();
            });
        }
        OnPropertyChanged(nameof(PinsWritten));
    }

    public BindingList<PinState> PinsState { get; set; }
    public int PinCount { get; }
    public uint MaxNumber { get; }

    public uint Number
    {
        get => _number;
        set
        {
            // Values are clamped to the pin range, so 12 with 3 pins becomes 7. NumberChanged runs
            // even when the value is unchanged, so each assignment can trigger an auto write.
            SetProperty(ref _number, value.Range(0u, MaxNumber), nameof(Number));
            NumberChanged();
        }
    }

    public uint? WrittenNumber { get; set; }
    public bool PinsWritten => WrittenNumber == Number;

    public bool AutoWrite 
    { 
        get => _autoWrite;
        set
        {
            if (_autoWrite == value) return;
            if (value)
            {
                // A write is queued at once, so turning AutoWrite on sends the current state
                // without waiting for the next change.
                _autoWriteThrottleDispatcher = new ThrottleDispatcher(AutoWriteMaxRate);
                _autoWriteThrottleDispatcher.Throttle(WriteParallel);
            }
            else
            {
                _autoWriteThrottleDispatcher?.Dispose();
                _autoWriteThrottleDispatcher = null;
            }
            SetProperty(ref _autoWrite, value);
        }
    }

    public int AutoWriteMaxRate
    {
        get => _autoWriteMaxRate;
        set
        {
            if (_autoWriteMaxRate == value) return;
            // While AutoWrite is off, only the field changes; the new rate takes effect when the
            // AutoWrite setter next builds a dispatcher.
            if (AutoWrite)
            {
                _autoWriteThrottleDispatcher?.Dispose();
                _autoWriteThrottleDispatcher = new ThrottleDispatcher(value);
            }
            SetProperty(ref _autoWriteMaxRate, value);
        }
    }

    public void WriteParallel()
    {
        try
        {
            // Device pin i maps to list entry PinCount - 1 - i. Pins are switched back to output
            // because ReadParallel leaves them as inputs.
            for (int i = 0; i < _parallelDevice.Pins.Length; i++)
            {
                var dataPin = _parallelDevice.Pins[i];
                var dataPinState = PinsState[PinCount - 1 - i].State;
                if (dataPin.GetPinMode() != PinMode.Output)
                    dataPin.SetPinMode(PinMode.Output);
                dataPin.Write(dataPinState);
            }
            WrittenNumber = Number;
            OnPropertyChanged(nameof(PinsWritten));
        }
        catch (Exception ex)
        {
            _moduleTools.LogErrorAndShowMessage(ex, $"Ошибка\n{ex.ToShortString()}");
        }
    }
    
    public bool AutoRead
    {
        get => _autoRead;
        set
        {
            if (_autoRead == value) return;
            if (value)
            {
                // Starts at once and repeats; each tick reads on the UI thread, where the pin list,
                // Number and the flag are edited and bound.
                _autoReadTimer = new System.Threading.Timer(o => Dispatcher.UIThread.Post(ReadParallel), null, 0, AutoReadRate);
            }
            else
            {
                _autoReadTimer?.Dispose();
                _autoReadTimer = null;
            }
            SetProperty(ref _autoRead, value);
        }
    }

    public int AutoReadRate
    {
        get => _autoReadRate;
        set
        {
            if (_autoReadRate == value) return;
            if (AutoRead)
            {
                _autoReadTimer?.Dispose();
                // The period is clamped to between 1 and 100000 milliseconds, and the new timer
                // fires its first tick at once.
                _autoReadTimer = new System.Threading.Timer(o => Dispatcher.UIThread.Post(ReadParallel), null, 0, value.Range(1, 100_000));
            }
            SetProperty(ref _autoReadRate, value.Range(1, 100_000));
        }
    }

    public void ReadParallel()
    {
        try
        {
            _pinsStateChanging = true;
            for (int i = 0; i < _parallelDevice.Pins.Length; i++)
            {
                var dataPin = _parallelDevice.Pins[i];
                if (dataPin.GetPinMode() == PinMode.Output)
                    dataPin.SetPinMode(PinMode.Input);
                // The value read from the pin is cast to bool.
                PinsState[PinCount - 1 - i].State = (bool)dataPin.Read();
            }
            // Reset on an exception too, so after a failed read later pin edits still update
            // Number.
            _pinsStateChanging = false;
            // Number is recomputed once from the complete list, after all pins have been read.
            PinsStateChanged();
        }
        catch (Exception ex)
        {
            _pinsStateChanging = false;
            _moduleTools.LogErrorAndShowMessage(ex, $"Ошибка\n{ex.ToShortString()}");
        }
    }

    public void Dispose()
    {
        // Only the throttle and timer are disposed here; the device is disposed by the module that
        // created it.
        _autoWriteThrottleDispatcher?.Dispose();
        _autoReadTimer?.Dispose();
    }

    public GenericGpioModuleData GetData()
    {
        // AutoRead is not saved, so reading from the device starts off after a reload.
        return new GenericGpioModuleData(Number, AutoWrite, AutoWriteMaxRate, AutoReadRate);
    }
}

public partial class PinState : ObservableObject
{
    public required ParallelPin Pin { get; init; }
    public int Index { get; init; }

    [ObservableProperty]
    private bool _state;
}
