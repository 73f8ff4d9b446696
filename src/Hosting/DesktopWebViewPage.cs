using Jalronor.Sdk.Desktop.Windows;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.UI.Xaml.Controls;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// A page showing a window of the MAUI application (<see cref="DesktopMauiApplication"/>): a Blazor WebView rendering the
/// root component at the window's route, over a backdrop showing the logo.
/// </summary>
internal sealed class DesktopWebViewPage : ContentPage
{
    private const string HostPage = "wwwroot/index.html";
    private const string RootSelector = "#app";
    private BlazorWebView? _view;

    /// <summary>How long the root gets after releasing before the page's content goes.</summary>
    private static readonly TimeSpan ScreensLetGo = TimeSpan.FromMilliseconds(500);

    private readonly DesktopRootComponent _root;
    private readonly DesktopWindowSeat _seat;
    private readonly WelcomeKeptAtTheOpening _opening;

    public DesktopWebViewPage(DesktopRootComponent root, string route, DesktopWindowSeat seat, string logo, WelcomeKeptAtTheOpening opening)
    {
        _root = root;
        _seat = seat;
        _opening = opening;
        // Set before the backdrop is laid under it, and before any of its events can fire.
        _view = Mounted(route);
        // The page runs to the window's edges; no safe area insets it.
        SafeAreaEdges = SafeAreaEdges.None;
        WindowBackdrop.Paint(this);
        Content = WindowBackdrop.Under(_view, WindowBackdrop.LogoFile(logo, AppContext.BaseDirectory));
    }

    private BlazorWebView Mounted(string route)
    {
        var view = new BlazorWebView
        {
            HostPage = HostPage,
            StartPath = route,
        };

        view.RootComponents.Add(new RootComponent
        {
            Selector = RootSelector,
            ComponentType = typeof(DesktopWindowRoot),
            Parameters = new Dictionary<string, object?>
            {
                ["Root"] = _root.Type,
                ["Seat"] = _seat,
            },
        });

        // Focus is taken once the WebView is loaded.
        view.Loaded += Placed;

        // The platform WebView is adjusted once the handler is in place: a transparent background and no default context menu.
        view.HandlerChanged += ShowingThePageThrough;
        view.BlazorWebViewInitialized += WithoutTheContextMenu;

        OpeningOnTheWelcomeKept(view, route);

        return view;
    }

    private void OpeningOnTheWelcomeKept(BlazorWebView view, string route)
    {
        if (_opening.ScriptFor(route) is { } script)
        {
            // Added once the core exists, before the start page is navigated to, so it runs on the page's first document.
            view.BlazorWebViewInitialized += (_, e) => _ = e.WebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
        }
    }

    /// <summary>
    /// Releases the window's root component, gives it a moment to finish, then disconnects the WebView and drops the page's
    /// content.
    /// </summary>
    public async Task ReleaseAsync()
    {
        if (_seat.Root is { } root)
        {
            try
            {
                await root.ReleaseAsync();
                // The pause follows a release that completed; a failed one skips it.
                await Task.Delay(ScreensLetGo);
            }
            catch (Exception ex) when (ex is ObjectDisposedException or InvalidOperationException)
            {
                // The services the root used are already gone; the content is let go regardless.
            }
        }
        // Reached also when release threw one of the caught exceptions; any other escapes and
        // leaves the WebView connected.
        _view?.Handler?.DisconnectHandler();
        Content = null;
    }

    private void Placed(object? sender, EventArgs e)
    {
        if (sender is not BlazorWebView view)
        {
            return;
        }
        // Unsubscribed so a later Loaded, as when the view is added again, does not take focus
        // again.
        view.Loaded -= Placed;

        view.Focus();

        // Keeps the Activated handler from being subscribed twice.
        if (_awaitingActivation)
        {
            return;
        }

        // Focus is taken again when the window is first activated.
        if (view.Window is { } window)
        {
            _awaitingActivation = true;
            window.Activated += Activated;
        }
    }

    private bool _awaitingActivation;

    private static void ShowingThePageThrough(object? sender, EventArgs e)
    {
        if ((sender as BlazorWebView)?.Handler?.PlatformView is WebView2 webView)
        {
            // Transparent so the logo backdrop under the view shows through until the page draws.
            webView.DefaultBackgroundColor = Microsoft.UI.Colors.Transparent;
        }
    }

    private static void WithoutTheContextMenu(object? sender, BlazorWebViewInitializedEventArgs e)
    {
        // CoreWebView2 exists only once the WebView is initialized, so the menu is turned off here
        // and not when the handler changes.
        e.WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
    }

    /// <summary>
    /// On the window's first activation, gives the page's WebView the focus, once.
    /// </summary>
    private void Activated(object? sender, EventArgs e)
    {
        if (sender is Microsoft.Maui.Controls.Window window)
        {
            window.Activated -= Activated;
        }

        // _view is always set by the constructor before this handler is ever subscribed.
        _view!.Focus();
    }
}
