using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// The windows a platform registers, by id: which are open, their commands, their settled bounds, and the app's end
/// once the last of them has closed.
/// </summary>
/// <param name="appGuards">The app's close guards, which a window's guards join and the last window asks.</param>
/// <param name="open">Opens a window on a route, on the platform.</param>
/// <param name="endAfterTheLastWindow">Ends the app once its last window has closed.</param>
/// <param name="logger">Where windows opening and closing are written, at debug.</param>
public sealed partial class DesktopWindowRegistry(
    DesktopCloseGuards appGuards,
    Func<string, CancellationToken, Task<DesktopWindowId>> open,
    Action endAfterTheLastWindow,
    ILogger logger) : IDesktopWindows
{
    private readonly Lock _gate = new();
    private readonly List<RegisteredDesktopWindow> _open = [];
    private int _numbered;

    /// <inheritdoc />
    public event Action? Changed;

    /// <inheritdoc />
    public event Action<DesktopWindowId, DesktopWindowBounds>? BoundsChanged;

    /// <inheritdoc />
    public IReadOnlyList<DesktopWindowId> Open
    {
        get
        {
            using (_gate.EnterScope())
            {
                return [.. _open.Select(window => window.Id)];
            }
        }
    }

    /// <summary>
    /// The app's guards, which the last open window asks.
    /// </summary>
    internal DesktopCloseGuards AppGuards => appGuards;

    /// <summary>
    /// Registers a window the platform made, under the next id.
    /// </summary>
    public RegisteredDesktopWindow Add(DesktopWindowControl control)
    {
        ArgumentNullException.ThrowIfNull(control);

        RegisteredDesktopWindow window;
        using (_gate.EnterScope())
        {
            window = new RegisteredDesktopWindow(this, new DesktopWindowId(++_numbered), control);
            _open.Add(window);
        }

        LogOpened(logger, window.Id.Number);
        Changed?.Invoke();
        return window;
    }

    /// <inheritdoc />
    public Task<DesktopWindowId> OpenAsync(string route, CancellationToken cancellationToken) => open(route, cancellationToken);

    /// <inheritdoc />
    public bool Activate(DesktopWindowId window)
    {
        if (Find(window) is not { } open)
        {
            return false;
        }

        open.Control.Activate();
        return true;
    }

    /// <inheritdoc />
    public void SetTitle(DesktopWindowId window, string title) => Find(window)?.Control.SetTitle(title);

    /// <inheritdoc />
    public void Resize(DesktopWindowId window, double width, double height) => Find(window)?.Control.Resize(width, height);

    /// <summary>
    /// Reports the settled bounds <paramref name="bounds"/> of <paramref name="window"/>.
    /// </summary>
    public void Move(DesktopWindowId window, DesktopWindowBounds bounds) => BoundsChanged?.Invoke(window, bounds);

    /// <summary>
    /// Whether <paramref name="window"/> is the only one open.
    /// </summary>
    internal bool IsLast(RegisteredDesktopWindow window)
    {
        using (_gate.EnterScope())
        {
            return _open.Count == 1 && _open[0] == window;
        }
    }

    /// <summary>
    /// Drops a window the platform destroyed; after the last one, the app ends.
    /// </summary>
    internal void Drop(RegisteredDesktopWindow window)
    {
        bool none;
        using (_gate.EnterScope())
        {
            if (!_open.Remove(window))
            {
                return;
            }

            none = _open.Count == 0;
        }

        LogClosed(logger, window.Id.Number);
        Changed?.Invoke();
        if (none)
        {
            endAfterTheLastWindow();
        }
    }

    private RegisteredDesktopWindow? Find(DesktopWindowId id)
    {
        using (_gate.EnterScope())
        {
            return _open.Find(window => window.Id == id);
        }
    }

    [LoggerMessage(Level = LogLevel.Debug, Message = "Windows: the window {Window} opened.")]
    private static partial void LogOpened(ILogger logger, int window);

    [LoggerMessage(Level = LogLevel.Debug, Message = "Windows: the window {Window} closed.")]
    private static partial void LogClosed(ILogger logger, int window);
}
