/*
 * Tells a listener which main view to show, as an enum Value, plus an optional Argument for that
 * view. Shared static instances cover the argument-free cases.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace TalneNex.ViewModels;

public sealed class MainViewChangeMessage : ValueChangedMessage<MainViewChangeMessage.Views>
{
    public MainViewChangeMessage(Views value, object? argument = null) : base(value)
    {
        // Argument stays null unless passed here; the init setter also allows an object
        // initializer.
        Argument = argument;
    }

    public object? Argument { get; init; }

    /// <summary>
    /// These instances are shared, so they carry no Argument. ImportModules has none and needs its
    /// own instance.
    /// </summary>
    public static readonly MainViewChangeMessage Modules = new(Views.Modules);
    public static readonly MainViewChangeMessage ModulesEdit = new(Views.ModulesEdit);
    public static readonly MainViewChangeMessage ModuleAdd = new(Views.ModuleAdd);
    public static readonly MainViewChangeMessage SelectAction = new(Views.SelectAction);
    public static readonly MainViewChangeMessage ExportModules = new(Views.ExportModules);
    public static readonly MainViewChangeMessage TcpServerConfiguration = new(Views.TcpServerConfiguration);

    public enum Views
    {
        Modules,
        ModulesEdit,
        ModuleAdd,
        SelectAction,
        ExportModules,
        ImportModules,
        TcpServerConfiguration
    }
}
