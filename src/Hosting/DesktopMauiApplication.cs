using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// The MAUI application, drawing its own windows: each shows a page rendering the root component through a Blazor WebView.
/// </summary>
public sealed class DesktopMauiApplication : Application
{
    private const string TheRoot = "/";

    /// <summary>
    /// How far a new window is moved down and across from the window before it.
    /// </summary>
    private const double CascadeStep = 28;

    private readonly IServiceProvider _services;
    private readonly DesktopWindowOptions _window;
    private readonly DesktopRootComponent _root;
    private readonly WelcomeKeptAtTheOpening _opening;

    internal DesktopMauiApplication(IServiceProvider services, DesktopWindowOptions window, DesktopRootComponent root)
    {
        _services = services;
        _window = window;
        _root = root;
        // Made once per application and handed to every page it makes.
        _opening = WelcomeKeptAtTheOpening.Of(services);
    }

    /// <summary>
    /// MAUI asks for the first window here and opens it itself; it needs no registry, unlike
    /// windows made through Open.
    /// </summary>
    protected override Microsoft.Maui.Controls.Window CreateWindow(IActivationState? activationState)
        => NewWindow(TheRoot).Window;

    /// <summary>
    /// Opens another window showing <paramref name="route"/> and returns the id it was registered under.
    /// </summary>
    internal DesktopWindowId Open(string route)
    {
        var (window, registered) = NewWindow(route);

        if (registered is null)
        {
            // With no window registry there is nothing to register the new window with.
            throw new InvalidOperationException("The app keeps no windows to open another among: AddDesktopMauiMachine() registers them.");
        }

        // Only windows after the first are opened here; it happens after the size, place and title
        // bar are set.
        OpenWindow(window);

        return registered.Id;
    }

    /// <summary>
    /// Makes a window on <paramref name="route"/>, registers it when there is a registry, sizes and places it, and gives it its
    /// title bar.
    /// </summary>
    private (Microsoft.Maui.Controls.Window Window, RegisteredDesktopWindow? Registered) NewWindow(string route)
    {
        var smallest = _window.Smallest;
        var seat = new DesktopWindowSeat { Chrome = new MauiDesktopWindow() };
        var windows = _services.GetService<MauiDesktopWindows>();
        var page = new DesktopWebViewPage(_root, route, seat, _window.Logo, _opening);
        var window = new Microsoft.Maui.Controls.Window(page)
        {
            Title = _window.Title(_services),
        };
        // Null when no window registry is registered; such a window recalls no bounds and gets no
        // title bar.
        seat.Window = windows?.Add(window, page);
        // A window with recalled bounds opens at their size; any other opens at the size the options ask for. Minimum and
        // maximum hold it at that size until it is first shown.
        var recalled = seat.Window is { } registration ? Recalled(registration.Id, route) : null;
        var opening = recalled is { } rememberedBounds ? new Size(rememberedBounds.Width, rememberedBounds.Height) : _window.Opening;
        window.Width = opening.Width;
        window.Height = opening.Height;
        window.MinimumWidth = opening.Width;
        window.MinimumHeight = opening.Height;
        window.MaximumWidth = opening.Width;
        window.MaximumHeight = opening.Height;

        // A window with recalled bounds goes back where it was; else it cascades from the last window, when there is one;
        // else the platform places it.
        var place = recalled is { } rememberedPlace ? new Point(rememberedPlace.X, rememberedPlace.Y) : Cascaded();
        if (place is { } position)
        {
            window.X = position.X;
            window.Y = position.Y;
        }

        // The title bar is attached only where windows are registered.
        if (windows is not null)
        {
            WindowsTitleBar.Attach(window, seat.Chrome);
        }

        // Once first shown, the window may shrink to the smallest size and grow without limit.
        void ShownOnce(object? sender, EventArgs e)
        {
            // Unsubscribed first so later activations leave the limits as they are; letting go
            // happens once per window.
            window.Activated -= ShownOnce;
            window.MinimumWidth = smallest.Width;
            window.MinimumHeight = smallest.Height;
            window.MaximumWidth = double.PositiveInfinity;
            window.MaximumHeight = double.PositiveInfinity;
            windows?.LetGo(window);
        }

        window.Activated += ShownOnce;
        return (window, seat.Window);
    }

    /// <summary>
    /// Where the next window goes: a step down and across from the last window, when it has a width; else nowhere, and the
    /// platform decides.
    /// </summary>
    /// <returns>Where the new window goes, or <see langword="null"/> when no standing window gives it one.</returns>
    private Point? Cascaded()
    {
        var standing = base.Windows.LastOrDefault();
        // The negated test is also true for a NaN width, so a window not yet sized gives no place
        // to cascade from.
        if (standing is null || !(standing.Width > 0))
        {
            return null;
        }

        // A last window at (100, 50) puts the next at (128, 78).
        return new Point(standing.X + CascadeStep, standing.Y + CascadeStep);
    }

    /// <summary>
    /// The bounds kept for the window <paramref name="id"/>, else those kept for <paramref name="route"/>, no smaller than the
    /// smallest size and fitted into the main display; <see langword="null"/> when none were kept.
    /// </summary>
    private DesktopWindowBounds? Recalled(DesktopWindowId id, string route)
    {
        var sized = _services.GetService<DesktopWindowSizes>();

        // Bounds kept by id win; the route's are used only when RememberBounds is unset or returns
        // null for this id.
        if ((_window.RememberBounds?.Invoke(id) ?? sized?.Recall(route)) is not { } recalled)
        {
            return null;
        }

        // The main display, in device-independent pixels, is what the kept bounds are fitted into.
        var display = DeviceDisplay.Current.MainDisplayInfo;
        // A reported density of zero is taken as 1 to avoid dividing by it; 2560 by 1440 at
        // density 2 gives 1280 by 720.
        var scale = display.Density > 0 ? display.Density : 1;
        var monitor = new DesktopWindowBounds { X = 0, Y = 0, Width = display.Width / scale, Height = display.Height / scale };
        // Floored before fitting, so a kept width of 800 against a smallest of 1024 opens at 1024.
        var floored = recalled with
        {
            Width = Math.Max(recalled.Width, _window.Smallest.Width),
            Height = Math.Max(recalled.Height, _window.Smallest.Height),
        };

        return floored.FitInto(monitor);
    }
}
