namespace TalneNex.Core.Utils;

public static class Extensions
{
    /// <summary>
    /// The exception's type and message, with those of its inner exceptions.
    /// </summary>
    public static string ToShortString(this Exception exception) => exception.InnerException is null
        ? $"{exception.GetType().Name}: {exception.Message}"
        : $"{exception.GetType().Name}: {exception.Message}\n{exception.InnerException.ToShortString()}";

    /// <summary>
    /// Clamps the value into [min, max].
    /// </summary>
    public static T Range<T>(this T value, T min, T max) where T : IComparable<T> =>
        value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
}

public static class VMUtils
{
    public static uint Range(uint value, uint min, uint max) => value.Range(min, max);
}

/// <summary>
/// Runs at most one action per interval: the first at once, later ones when the interval since
/// the last run has passed, only the newest of those that wait.
/// </summary>
public class ThrottleDispatcher(int maxRateMs) : IDisposable
{
    private readonly object _lock = new();
    private DateTime _lastRun = DateTime.MinValue;
    private Action? _pending;
    private bool _disposed;

    protected virtual TimeSpan DelayBeforeRun(TimeSpan sinceLastRun) =>
        sinceLastRun.TotalMilliseconds >= maxRateMs ? TimeSpan.Zero : TimeSpan.FromMilliseconds(maxRateMs) - sinceLastRun;

    public void Throttle(Action action)
    {
        lock (_lock)
        {
            if (_disposed) return;
            var delay = DelayBeforeRun(DateTime.UtcNow - _lastRun);
            if (delay == TimeSpan.Zero && _pending is null)
            {
                _lastRun = DateTime.UtcNow;
                action();
                return;
            }

            var scheduled = _pending is not null;
            _pending = action;
            if (scheduled) return;
            Task.Delay(delay).ContinueWith(_ => Avalonia.Threading.Dispatcher.UIThread.Post(RunPending));
        }
    }

    private void RunPending()
    {
        Action? action;
        lock (_lock)
        {
            action = _pending;
            _pending = null;
            if (_disposed || action is null) return;
            _lastRun = DateTime.UtcNow;
        }
        action();
    }

    public void Dispose()
    {
        lock (_lock) _disposed = true;
    }
}

/// <summary>
/// Waits the whole interval before every run, so a burst of calls ends in one run of the newest.
/// </summary>
public class WaitingThrottleDispatcher(int maxRateMs) : ThrottleDispatcher(maxRateMs)
{
    private readonly int _maxRateMs = maxRateMs;

    protected override TimeSpan DelayBeforeRun(TimeSpan sinceLastRun) => TimeSpan.FromMilliseconds(_maxRateMs);
}
