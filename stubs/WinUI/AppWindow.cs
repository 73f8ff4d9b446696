// Stand-in for the Windows App SDK's AppWindow (Microsoft.UI.Windowing): only the members the library calls. The
// state is kept; a move, resize or presenter change raises Changed; IsVisible is false since nothing is on a screen.
using Windows.Graphics;

namespace Microsoft.UI.Windowing;

/// <summary>
/// The system's window: its id, title bar, presenter, place and size.
/// </summary>
public sealed class AppWindow
{
    private static ulong s_numbered;

    internal AppWindow() => Presenter = new OverlappedPresenter(this);

    /// <summary>The window's id.</summary>
    public WindowId Id { get; } = new(Interlocked.Increment(ref s_numbered));

    /// <summary>The system's title bar.</summary>
    public AppWindowTitleBar TitleBar { get; } = new();

    /// <summary>How the window is presented.</summary>
    public AppWindowPresenter Presenter { get; }

    /// <summary>Where the window stands, in pixels.</summary>
    public PointInt32 Position { get; private set; }

    /// <summary>The window's size, in pixels.</summary>
    public SizeInt32 Size { get; private set; }

    /// <summary>The size of the client area, in pixels; the stand-in's frame takes no room.</summary>
    public SizeInt32 ClientSize => Size;

    /// <summary>False: nothing is on a screen here.</summary>
    public bool IsVisible => false;

    /// <summary>Raised when the window moves, is resized or changes its presenter's state.</summary>
    public event EventHandler<AppWindowChangedEventArgs>? Changed;

    /// <summary>Raised before the window closes; a handler may cancel the close.</summary>
    public event EventHandler<AppWindowClosingEventArgs>? Closing;

    /// <summary>Moves and resizes the window.</summary>
    public void MoveAndResize(RectInt32 rect)
    {
        var moved = Position != new PointInt32(rect.X, rect.Y);
        var resized = Size != new SizeInt32(rect.Width, rect.Height);
        Position = new PointInt32(rect.X, rect.Y);
        Size = new SizeInt32(rect.Width, rect.Height);
        if (moved || resized)
        {
            OnChanged(new AppWindowChangedEventArgs { DidPositionChange = moved, DidSizeChange = resized });
        }
    }

    /// <summary>Asks the handlers of <see cref="Closing"/>; true when none cancelled.</summary>
    internal bool MayClose()
    {
        AppWindowClosingEventArgs closing = new();
        Closing?.Invoke(this, closing);
        return !closing.Cancel;
    }

    internal void OnChanged(AppWindowChangedEventArgs change) => Changed?.Invoke(this, change);
}

/// <summary>A window's id.</summary>
/// <param name="Value">The id's value.</param>
public readonly record struct WindowId(ulong Value);

/// <summary>The system's title bar of a window.</summary>
public sealed class AppWindowTitleBar
{
    /// <summary>Whether the content is drawn into the title bar's area.</summary>
    public bool ExtendsContentIntoTitleBar { get; set; }
}

/// <summary>What changed in a window.</summary>
public sealed class AppWindowChangedEventArgs : EventArgs
{
    /// <summary>The size changed.</summary>
    public bool DidSizeChange { get; init; }

    /// <summary>The presenter's state changed.</summary>
    public bool DidPresenterChange { get; init; }

    /// <summary>The place changed.</summary>
    public bool DidPositionChange { get; init; }
}

/// <summary>A window about to close.</summary>
public sealed class AppWindowClosingEventArgs : EventArgs
{
    /// <summary>Set to keep the window open.</summary>
    public bool Cancel { get; set; }
}

/// <summary>How a window is presented.</summary>
public abstract class AppWindowPresenter
{
}

/// <summary>The state of an overlapped window.</summary>
public enum OverlappedPresenterState
{
    /// <summary>Maximised.</summary>
    Maximized,

    /// <summary>Minimised.</summary>
    Minimized,

    /// <summary>Neither.</summary>
    Restored,
}

/// <summary>
/// An overlapped window's presenter: its buttons, border and state; a change of state raises the window's Changed.
/// </summary>
public sealed class OverlappedPresenter : AppWindowPresenter
{
    private readonly AppWindow _window;

    internal OverlappedPresenter(AppWindow window) => _window = window;

    /// <summary>Whether the user may resize the window.</summary>
    public bool IsResizable { get; set; } = true;

    /// <summary>Whether the window may be maximised.</summary>
    public bool IsMaximizable { get; set; } = true;

    /// <summary>Whether the window may be minimised.</summary>
    public bool IsMinimizable { get; set; } = true;

    /// <summary>Whether the window has a border.</summary>
    public bool HasBorder { get; private set; } = true;

    /// <summary>Whether the system draws its title bar.</summary>
    public bool HasTitleBar { get; private set; } = true;

    /// <summary>The window's state.</summary>
    public OverlappedPresenterState State { get; private set; } = OverlappedPresenterState.Restored;

    /// <summary>Sets the border and the system's title bar.</summary>
    public void SetBorderAndTitleBar(bool hasBorder, bool hasTitleBar)
    {
        HasBorder = hasBorder;
        HasTitleBar = hasTitleBar;
    }

    /// <summary>Minimises the window.</summary>
    public void Minimize() => Become(OverlappedPresenterState.Minimized);

    /// <summary>Maximises the window.</summary>
    public void Maximize() => Become(OverlappedPresenterState.Maximized);

    /// <summary>Restores the window.</summary>
    public void Restore() => Become(OverlappedPresenterState.Restored);

    private void Become(OverlappedPresenterState state)
    {
        if (State != state)
        {
            State = state;
            _window.OnChanged(new AppWindowChangedEventArgs { DidPresenterChange = true });
        }
    }
}
