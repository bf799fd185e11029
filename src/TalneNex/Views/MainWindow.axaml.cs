/*
 * Switches the main window in or out of full screen when a boolean message arrives through the
 * default weak-reference messenger; the window subscribes when built and unsubscribes once closed.
 */
using System;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;

namespace TalneNex.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        
        // The handler is static and gets the window as recipient, so no closure captures this.
        WeakReferenceMessenger.Default.Register<MainWindow, ChangeFullscreenModeMessage>(this, FullscreenMessageHandler);
    }

    public bool Fullscreen
    {
        // False sets Normal, not any earlier maximized state.
        set => WindowState = value ? WindowState.FullScreen : WindowState.Normal;
    }
    
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // Stops later messages reaching a closed window.
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    private static void FullscreenMessageHandler(MainWindow window, ChangeFullscreenModeMessage message)
    {
        window.Fullscreen = message.Value;
    }
}

public sealed class ChangeFullscreenModeMessage : CommunityToolkit.Mvvm.Messaging.Messages.ValueChangedMessage<bool>
{
    public ChangeFullscreenModeMessage(bool enable) : base(enable)
    {
    }
}
