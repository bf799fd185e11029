using System.Reactive.Disposables;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace TalneNex.Core;

public class ViewModelBase : ObservableObject
{
}

/// <summary>
/// Holds the subscriptions a view model makes; disposing it ends them.
/// </summary>
public class DisposableViewModelBase : ViewModelBase, IDisposable
{
    protected CompositeDisposable Disposable { get; } = new();

    public virtual void Dispose() => Disposable.Dispose();
}

public static class DisposableExtensions
{
    public static T DisposeWith<T>(this T item, CompositeDisposable compositeDisposable) where T : IDisposable
    {
        compositeDisposable.Add(item);
        return item;
    }
}

/// <summary>
/// A dialog shown in the window's overlay; Result completes when the dialog closes.
/// </summary>
public partial class DialogViewModelBase : ViewModelBase
{
    private readonly TaskCompletionSource<bool> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<bool> Result => _result.Task;

    protected void Close(bool result) => _result.TrySetResult(result);

    protected void CloseWithSuccess() => Close(true);

    protected void CloseWithException(Exception exception) => _result.TrySetException(exception);

    [RelayCommand]
    private void Close() => Close(false);
}
