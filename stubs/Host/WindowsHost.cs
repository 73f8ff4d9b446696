// The Windows host stand-in: what MAUI's Windows platform (MauiWinUIApplication) does for a MAUI app, on this machine.
// It runs the app's main loop on the calling thread, installs Essentials' platform part, gives the application and its
// windows their handlers, raises the Windows lifecycle and the windows' own events, and connects each page's
// BlazorWebView. A caller can act as the user: close a window as its close button does, move or resize it.
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Windows.Graphics;

namespace WindowsHostStandIn;

/// <summary>Runs a MAUI app as the Windows platform does.</summary>
public sealed class WindowsHost
{
    private readonly HostLoop _loop;
    private readonly MauiContext _context;
    private IWindow? _active;

    private WindowsHost(HostLoop loop, MauiApp app)
    {
        _loop = loop;
        App = app;
        _context = new MauiContext(app.Services);
        Application = app.Services.GetRequiredService<IApplication>();
        // As on WinUI's main thread, the application's dispatcher is this thread's, taken before another thread asks.
        _ = ((BindableObject)Application).Dispatcher;
    }

    /// <summary>The app running.</summary>
    public MauiApp App { get; }

    /// <summary>The app's application.</summary>
    public IApplication Application { get; }

    /// <summary>Whether the app quit.</summary>
    public bool Quitted => _loop.Ended;

    /// <summary>
    /// Makes the calling thread the main thread, composes the app through <paramref name="createMauiApp"/> and opens
    /// its first window.
    /// </summary>
    public static WindowsHost Start(Func<MauiApp> createMauiApp)
    {
        ArgumentNullException.ThrowIfNull(createMauiApp);

        // A host starts as a new process would: no application of an earlier host is current.
        Microsoft.Maui.Controls.Application.Current = null;
        IPlatformApplication.Current = null;
        HostLoop loop = new();
        _ = DispatcherProvider.SetCurrent(loop);
        HostEssentials.Install();
        var host = new WindowsHost(loop, createMauiApp());
        IPlatformApplication.Current = new PlatformApplication(host);
        var handler = new HostApplicationHandler(host);
        handler.SetMauiContext(host._context);
        host.Application.Handler = handler;
        host.Show(host.Application.CreateWindow(new ActivationState(host._context)));
        return host;
    }

    /// <summary>Runs the main loop until the app quits.</summary>
    public void Run() => _loop.RunUntil(static () => false, Timeout.InfiniteTimeSpan);

    /// <summary>Runs the main loop until <paramref name="done"/> holds or the app quits; false on a time-out.</summary>
    public bool RunUntil(Func<bool> done, TimeSpan timeout) => _loop.RunUntil(done, timeout);

    /// <summary>Runs <paramref name="action"/> on the main thread.</summary>
    public void Post(Action action) => _loop.Dispatch(action);

    /// <summary>The WinUI window of <paramref name="window"/>.</summary>
    public static Microsoft.UI.Xaml.Window Native(IWindow window) =>
        (Microsoft.UI.Xaml.Window)window.Handler!.PlatformView!;

    /// <summary>Closes <paramref name="window"/> as its close button does.</summary>
    public void CloseAsUser(IWindow window) => Close(window);

    /// <summary>Moves and resizes <paramref name="window"/> as the user does.</summary>
    public static void PlaceAsUser(IWindow window, int x, int y, int width, int height) =>
        Native(window).AppWindow.MoveAndResize(new RectInt32(x, y, width, height));

    /// <summary>Makes the platform window of <paramref name="window"/>, shows and activates it.</summary>
    internal void Show(IWindow window)
    {
        HostWindowHandler handler = new();
        handler.SetMauiContext(_context);
        window.Handler = handler;
        var native = handler.PlatformView;
        App.Services.GetRequiredService<ILifecycleEventService>().InvokeEvents<WindowsLifecycle.OnWindowCreated>(
            nameof(WindowsLifecycle.OnWindowCreated), created => created(native));
        window.Created();
        foreach (var view in WebViewsOf(window))
        {
            BlazorWebViewHandler webView = new();
            webView.SetMauiContext(_context);
            view.Handler = webView;
            _ = Tell(webView, window);
        }

        Console.WriteLine($"[host] window opened: \"{window.Title}\" {window.Width}x{window.Height} at {window.X},{window.Y}");
        Activate(window);
    }

    /// <summary>Asks the window's Closing handlers, then destroys it unless one cancelled.</summary>
    internal void Close(IWindow window)
    {
        if (window.Handler is null || !Native(window).AppWindow.MayClose())
        {
            return;
        }

        foreach (var view in WebViewsOf(window))
        {
            view.Handler?.DisconnectHandler();
        }

        if (_active == window)
        {
            _active = null;
        }

        Console.WriteLine($"[host] window closed: \"{window.Title}\"");
        window.Destroying();
    }

    /// <summary>Brings <paramref name="window"/> to the front.</summary>
    internal void Activate(IWindow window)
    {
        if (_active == window)
        {
            return;
        }

        _active?.Deactivated();
        _active = window;
        Native(window).Activate();
        window.Activated();
    }

    /// <summary>Ends the main loop.</summary>
    internal void Quit()
    {
        Console.WriteLine("[host] the app quit");
        _loop.End();
    }

    /// <summary>The Blazor web views on the window's page.</summary>
    private static IEnumerable<BlazorWebView> WebViewsOf(IWindow window)
    {
        Stack<IView> views = new();
        if (window.Content is ContentPage { Content: { } content })
        {
            views.Push(content);
        }

        while (views.TryPop(out var view))
        {
            if (view is BlazorWebView webView)
            {
                yield return webView;
            }
            else if (view is Microsoft.Maui.ILayout layout)
            {
                foreach (var child in layout)
                {
                    views.Push(child);
                }
            }
        }
    }

    /// <summary>Prints what the page rendered, or why it could not.</summary>
    private static async Task Tell(BlazorWebViewHandler webView, IWindow window)
    {
        try
        {
            Console.WriteLine($"[host] \"{window.Title}\" shows: {await webView.Rendered}");
        }
        catch (Exception failure)
        {
            Console.Error.WriteLine($"[host] \"{window.Title}\" failed to render: {failure}");
        }
    }

    /// <summary>The platform application MAUI's code finds through IPlatformApplication.Current.</summary>
    private sealed class PlatformApplication(WindowsHost host) : IPlatformApplication
    {
        public IServiceProvider Services => host.App.Services;

        public IApplication Application => host.Application;
    }
}
