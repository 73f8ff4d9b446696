namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// The window a page stands in, as its own chrome sees it: its drag region, its state and its buttons' commands.
/// </summary>
public interface IDesktopWindow
{
    /// <summary>
    /// Who draws the window's frame.
    /// </summary>
    DesktopWindowChrome Chrome { get; }

    /// <summary>
    /// How the window stands.
    /// </summary>
    DesktopWindowState State { get; }

    /// <summary>
    /// The bar the window is dragged by, and what on it stays interactive.
    /// </summary>
    WindowDragRegion Region { get; }

    /// <summary>
    /// Replaces the drag region.
    /// </summary>
    void SetDragRegion(WindowDragRegion region);

    /// <summary>
    /// Minimises the window.
    /// </summary>
    Task MinimizeAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Maximises the window, or restores a maximised one.
    /// </summary>
    Task ToggleMaximizedAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Raised with the new state when the window's state changes.
    /// </summary>
    event Action<DesktopWindowState>? StateChanged;

    /// <summary>
    /// Raised when the bar's height changes.
    /// </summary>
    event Action? BarHeightChanged;

    /// <summary>
    /// Raised when the drag region changes.
    /// </summary>
    event Action? RegionChanged;
}
