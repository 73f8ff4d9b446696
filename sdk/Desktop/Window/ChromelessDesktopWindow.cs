namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// The window of a scope that has none of its own: the system draws its frame, it stands restored with no drag region,
/// and its commands have nothing to act on.
/// </summary>
public sealed class ChromelessDesktopWindow : IDesktopWindow
{
    private ChromelessDesktopWindow()
    {
    }

    /// <summary>
    /// The one chromeless window.
    /// </summary>
    public static ChromelessDesktopWindow Instance { get; } = new();

    /// <inheritdoc />
    public DesktopWindowChrome Chrome => DesktopWindowChrome.System;

    /// <inheritdoc />
    public DesktopWindowState State => DesktopWindowState.Restored;

    /// <inheritdoc />
    public WindowDragRegion Region => WindowDragRegion.Empty;

    // Nothing ever changes, so nothing is ever raised.
    /// <inheritdoc />
    public event Action<DesktopWindowState>? StateChanged { add { } remove { } }

    /// <inheritdoc />
    public event Action? BarHeightChanged { add { } remove { } }

    /// <inheritdoc />
    public event Action? RegionChanged { add { } remove { } }

    /// <inheritdoc />
    public void SetDragRegion(WindowDragRegion region)
    {
        // The system's own bar drags this window.
    }

    /// <inheritdoc />
    public Task MinimizeAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <inheritdoc />
    public Task ToggleMaximizedAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
