// Part of the Windows host stand-in: MAUI's application and window handlers as the Windows platform runs them. The
// application handler opens, closes and activates windows and quits; a window's platform view is the WinUI window
// stand-in, whose place and size follow the MAUI window and are reported back through IWindow.FrameChanged.
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;
using Windows.Graphics;

namespace WindowsHostStandIn;

/// <summary>The application's handler; its platform view is the host.</summary>
internal sealed class HostApplicationHandler(WindowsHost host)
    : ElementHandler<IApplication, WindowsHost>(Mapper, Commands)
{
    private static readonly PropertyMapper<IApplication, HostApplicationHandler> Mapper = new(ElementMapper);

    private static readonly CommandMapper<IApplication, HostApplicationHandler> Commands = new(ElementCommandMapper)
    {
        [nameof(IApplication.OpenWindow)] = (handler, application, request) =>
            handler.PlatformView.Show(application.CreateWindow(
                new ActivationState(handler.MauiContext!, ((OpenWindowRequest)request!).State!))),
        [nameof(IApplication.CloseWindow)] = (handler, _, window) => handler.PlatformView.Close((IWindow)window!),
        [nameof(IApplication.ActivateWindow)] = (handler, _, window) => handler.PlatformView.Activate((IWindow)window!),
        ["Terminate"] = (handler, _, _) => handler.PlatformView.Quit(),
    };

    /// <inheritdoc />
    protected override WindowsHost CreatePlatformElement() => host;
}

/// <summary>A window's handler; its platform view is a WinUI window stand-in.</summary>
internal sealed class HostWindowHandler() : ElementHandler<IWindow, Microsoft.UI.Xaml.Window>(Mapper)
{
    private static readonly PropertyMapper<IWindow, HostWindowHandler> Mapper = new(ElementMapper)
    {
        [nameof(IWindow.X)] = Place,
        [nameof(IWindow.Y)] = Place,
        [nameof(IWindow.Width)] = Place,
        [nameof(IWindow.Height)] = Place,
    };

    /// <inheritdoc />
    protected override Microsoft.UI.Xaml.Window CreatePlatformElement() => new();

    /// <inheritdoc />
    protected override void ConnectHandler(Microsoft.UI.Xaml.Window platformView) => platformView.AppWindow.Changed += Reported;

    /// <inheritdoc />
    protected override void DisconnectHandler(Microsoft.UI.Xaml.Window platformView) => platformView.AppWindow.Changed -= Reported;

    /// <summary>Moves the platform window where the MAUI window asks; what it leaves unset stays as it is.</summary>
    private static void Place(HostWindowHandler handler, IWindow window)
    {
        var appWindow = handler.PlatformView.AppWindow;
        static int Or(double asked, int current) => double.IsNaN(asked) || asked < 0 ? current : (int)Math.Round(asked);
        appWindow.MoveAndResize(new RectInt32(
            Or(window.X, appWindow.Position.X),
            Or(window.Y, appWindow.Position.Y),
            Or(window.Width, appWindow.Size.Width),
            Or(window.Height, appWindow.Size.Height)));
    }

    /// <summary>The platform window moved or was resized: the MAUI window hears of its frame.</summary>
    private void Reported(object? sender, Microsoft.UI.Windowing.AppWindowChangedEventArgs change)
    {
        if (VirtualView is { } window && (change.DidPositionChange || change.DidSizeChange))
        {
            var appWindow = PlatformView.AppWindow;
            window.FrameChanged(new Rect(appWindow.Position.X, appWindow.Position.Y, appWindow.Size.Width, appWindow.Size.Height));
        }
    }
}
