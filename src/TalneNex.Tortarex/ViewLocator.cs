/*
 * Picks views for ViewModelBase instances by rewriting the type name.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using TalneNex.Core;

namespace TalneNex.Tortarex;

/// <summary>
/// https://docs.avaloniaui.net/docs/concepts/view-locator
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control Build(object? data)
    {
        var type = data!.GetType();
        
        // For example, TalneNex.Tortarex.ViewModels.MainVM becomes TalneNex.Tortarex.Views.MainVM
        // here, then TalneNex.Tortarex.Views.MainView on the next line.
        var name = type.FullName!.Replace("ViewModel", "View");

        name = name.Replace("VM", "View");
        
        var uiType = Type.GetType(name);
        
        if (uiType is not null)
        {
            return (Control)Activator.CreateInstance(uiType)!;
        }
          
        // An unresolved name shows as text instead of throwing.
        return new TextBlock { Text = "Not Found: " + name };

    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
