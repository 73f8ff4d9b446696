/*
 * Adapts MAUI windows to IDesktopWindows by keeping a DesktopWindowRegistry and feeding it
 * per-window actions. Add registers a DesktopWindowControl whose actions are posted to the main
 * thread. It also starts a WindowBoundsWatch that reports position and size changes to the
 * registry. Two maps under one lock tie each MAUI window to its registration and its watch. On
 * Destroying, the event hookups are undone, the watch is stopped, both entries are removed and the
 * registration is marked closed.
 */
using Jalronor.Sdk.Desktop.Maui.Lifetime;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Desktop.Windows;

using Microsoft.Extensions.Logging;

using System;
using System.Runtime.CompilerServices;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

internal sealed class MauiDesktopWindows : IDesktopWindows
{
    private readonly DesktopWindowRegistry _registry;
    private readonly System.Threading.Lock _gate = new();
    private readonly Dictionary<Microsoft.Maui.Controls.Window, RegisteredDesktopWindow> _held = [];
    private readonly Dictionary<Microsoft.Maui.Controls.Window, WindowBoundsWatch> _watched = [];

    public MauiDesktopWindows(
        MauiDesktopLifetime lifetime, ILogger<MauiDesktopWindows> logger)
    {
        // The registry is given OpenOnTheMainThreadAsync as its way to create a window, together
        // with the lifetime's guards and EndAfterTheLastWindow.
        _registry = new DesktopWindowRegistry(
            lifetime.Guards,
            OpenOnTheMainThreadAsync,
            lifetime.EndAfterTheLastWindow,
            logger);
    }

    public event Action? Changed
    {
        add => _registry.Changed += value;
        remove => _registry.Changed -= value;
    }

    public event Action<DesktopWindowId, DesktopWindowBounds>? BoundsChanged
    {
        add => _registry.BoundsChanged += value;
        remove => _registry.BoundsChanged -= value;
    }

    public IReadOnlyList<DesktopWindowId> Open => _registry.Open;

    public Task<DesktopWindowId> OpenAsync(string route, CancellationToken cancellationToken)
    {
        return _registry.OpenAsync(route, cancellationToken);
    }

    public bool Activate(DesktopWindowId window)
    {
        return _registry.Activate(window);
    }

    public void SetTitle(DesktopWindowId window, string title)
    {
        _registry.SetTitle(window, title);
    }

    public void Resize(DesktopWindowId window, double width, double height)
    {
        _registry.Resize(window, width, height);
    }

    public RegisteredDesktopWindow Add(
        Microsoft.Maui.Controls.Window window, DesktopWebViewPage page)
    {
        // Each action is posted with BeginInvokeOnMainThread, so callers on any thread return at
        // once without waiting for the window to change.
        var control = new DesktopWindowControl
        {
            Close = () => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => Microsoft.Maui.Controls.Application.Current?.CloseWindow(
                window)),
            Activate = () => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(
                () => Microsoft.Maui.Controls.Application.Current?.ActivateWindow(window)),
            SetTitle = title => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => window.Title = title),
            Release = () => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(
                () =>
                {
                    // The page's release is started but not awaited.
                    _ = page.ReleaseAsync();
                }),
            Resize = (width, height) => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(
                () => Resize(window, width, height))
        };

        // The window enters _held only after registration, so a Find running between these steps
        // does not yet see it.
        var registered = _registry.Add(control);

        using (_gate.EnterScope())
        {
            _held[window] = registered;
        }

        // The watch reads the window's current bounds on demand through this delegate and passes
        // them to the registry's Move under this registration's id.
        var watch = new WindowBoundsWatch(
            window.Dispatcher,
            () => new DesktopWindowBounds
            {
                X = window.X,
                Y = window.Y,
                Width = window.Width,
                Height = window.Height
            },
            registered.LetGo,
            bounds => _registry.Move(registered.Id, bounds));

        using (_gate.EnterScope())
        {
            _watched[window] = watch;
        }

        // Position changes arrive through PropertyChanged filtered to X and Y, size changes
        // through SizeChanged; both only notify the watch.
        window.SizeChanged += OnSize;
        window.PropertyChanged += OnMoved;
        window.Destroying += OnDestroying;

        return registered;

        void OnMoved(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(Microsoft.Maui.Controls.Window.X)
                or nameof(Microsoft.Maui.Controls.Window.Y))
            {
                watch.Changed();
            }
        }

        void OnSize(object? sender, EventArgs e)
        {
            watch.Changed();
        }

        void OnDestroying(object? sender, EventArgs e)
        {
            // Unhooking first keeps bounds events from reaching a stopped watch; the registration
            // is marked closed only after leaving both maps.
            window.Destroying -= OnDestroying;
            window.SizeChanged -= OnSize;
            window.PropertyChanged -= OnMoved;

            watch.Stop();

            using (_gate.EnterScope())
            {
                _held.Remove(window);
                _watched.Remove(window);
            }
            registered.Closed();
        }
    }

    private static void Resize(Microsoft.Maui.Controls.Window window, double width, double height)
    {
        window.Width = width;
        window.Height = height;
    }

    public void LetGo(Microsoft.Maui.Controls.Window window)
    {
        WindowBoundsWatch? watch;

        using (_gate.EnterScope())
        {
            // Looked up under the lock but called outside it; an unknown or already destroyed
            // window does nothing.
            _watched.TryGetValue(window, out watch);
        }

        watch?.LetGo();
    }

    public RegisteredDesktopWindow? Find(Func<Microsoft.Maui.Controls.Window, bool> matches)
    {
        KeyValuePair<Microsoft.Maui.Controls.Window, RegisteredDesktopWindow>[] held;

        using (_gate.EnterScope())
        {
            // Copied under the lock so matches runs without holding it; with no match, the default
            // pair yields null.
            held = [.. _held];
        }

        return held.FirstOrDefault(pair => matches(pair.Key)).Value;
    }

    private static Task<DesktopWindowId> OpenOnTheMainThreadAsync(
        string route, CancellationToken cancellationToken)
    {
        return Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Cancellation is checked only once the call reaches the main thread; any application
            // other than DesktopMauiApplication throws.
            return Microsoft.Maui.Controls.Application.Current is DesktopMauiApplication application
                ? application.Open(route)
                : throw new InvalidOperationException(
                "A window is opened by the DesktopMauiApplication that UseDesktopApp registers, " +
                "and the app runs another.");
        });
    }
}
