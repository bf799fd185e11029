using Avalonia.Controls;
using Avalonia.Controls.Templates;
using TalneNex.Core;

namespace TalneNex;

/// <summary>
/// Finds the view of a view model by name: Foo.ViewModels.BarViewModel shows as Foo.Views.BarView.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control Build(object? data)
    {
        var type = data!.GetType();
        var name = type.FullName!.Replace("ViewModel", "View");
        var viewType = type.Assembly.GetType(name);
        return viewType is null
            ? new TextBlock { Text = "Not Found: " + name }
            : (Control)Activator.CreateInstance(viewType)!;
    }

    public bool Match(object? data) => data is ViewModelBase;
}
