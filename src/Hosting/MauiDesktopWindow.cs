/*
 * Holds the state of one window with owned chrome for code that works through IDesktopWindow.
 * Hosting code supplies the minimize and maximize actions through Control and pushes state changes
 * through Become. Requests from callers run those actions on the MAUI main thread. The drag region
 * is swapped atomically, and listeners hear only of real changes.
 */
using Jalronor.Sdk.Desktop.Window;

using Microsoft.Maui.ApplicationModel;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

internal sealed class MauiDesktopWindow : IDesktopWindow
{
    public DesktopWindowChrome Chrome => DesktopWindowChrome.Owned;
    private DesktopWindowState _state;
    private Action? _minimize;
    private Action? _toggleMaximized;
    private WindowDragRegion _region = WindowDragRegion.Empty;

    public event Action<DesktopWindowState>? StateChanged;
    public event Action? BarHeightChanged;
    public event Action? RegionChanged;

    public DesktopWindowState State => _state;

    public WindowDragRegion Region => Volatile.Read(in _region);

    public void SetDragRegion(WindowDragRegion region)
    {
        ArgumentNullException.ThrowIfNull(region);

        // Exchange returns the replaced region, so each caller compares against what it replaced.
        // BarHeightChanged fires only when the height differs, and RegionChanged fires for either
        // kind of change.
        var previous = Interlocked.Exchange(ref _region, region);

        if (previous.BarHeight == region.BarHeight
            && previous.Areas.SequenceEqual(region.Areas))
        {
            return;
        }

        if (previous.BarHeight != region.BarHeight)
        {
            BarHeightChanged?.Invoke();
        }

        RegionChanged?.Invoke();
    }

    public Task MinimizeAsync(CancellationToken cancellationToken)
    {
        return OnTheWindowAsync(_minimize, cancellationToken);
    }

    public Task ToggleMaximizedAsync(CancellationToken cancellationToken)
    {
        return OnTheWindowAsync(_toggleMaximized, cancellationToken);
    }

    public void Control(Action? minimize, Action? toggleMaximized)
    {
        _minimize = minimize;
        _toggleMaximized = toggleMaximized;
    }

    public void Become(DesktopWindowState state)
    {
        if (state == _state)
        {
            return;
        }

        _state = state;

        StateChanged?.Invoke(state);
    }

    private static Task OnTheWindowAsync(Action? action, CancellationToken cancellationToken)
    {
        // Cancellation is checked once, before dispatch; with no action set, the call completes
        // without doing anything.
        cancellationToken.ThrowIfCancellationRequested();

        return action is null
            ? Task.CompletedTask
            : MainThread.InvokeOnMainThreadAsync(action);
    }
}
