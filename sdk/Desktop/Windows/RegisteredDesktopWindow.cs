using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// One window of a <see cref="DesktopWindowRegistry"/>: its id, its close guards and its close.
/// </summary>
public sealed class RegisteredDesktopWindow
{
    private readonly DesktopWindowRegistry _registry;

    /// <summary>
    /// The window's own guards, asked before it closes.
    /// </summary>
    private readonly DesktopCloseGuards _guards;

    private readonly Lock _gate = new();

    /// <summary>
    /// What removes each of the window's guards from the app's guards, once the window is gone.
    /// </summary>
    private readonly List<IDisposable> _inTheApp = [];
    private int _closing;

    internal RegisteredDesktopWindow(DesktopWindowRegistry registry, DesktopWindowId id, DesktopWindowControl control)
    {
        _registry = registry;
        Id = id;
        Control = control;
        // A window's own guards only decide; the window's close is this class's, not theirs.
        _guards = new DesktopCloseGuards(static () => { }, NullLogger.Instance);
    }

    /// <summary>
    /// The window's id.
    /// </summary>
    public DesktopWindowId Id { get; }

    /// <summary>
    /// Whether the window has guards to ask before it closes: its own, or for the last open window, the app's.
    /// </summary>
    public bool HasGuards => _registry.IsLast(this) ? _registry.AppGuards.HasGuards : _guards.HasGuards;

    /// <summary>
    /// Whether the window's close has been allowed and is under way.
    /// </summary>
    public bool Closing => Volatile.Read(in _closing) == 1;

    /// <summary>
    /// What the platform does to the window.
    /// </summary>
    internal DesktopWindowControl Control { get; }

    /// <summary>
    /// The window's first settled bounds, reported as a change of its bounds.
    /// </summary>
    public void LetGo(DesktopWindowBounds bounds) => _registry.Move(Id, bounds);

    /// <summary>
    /// Adds a guard that guards both this window's close and the app's quit; disposing it removes it from both.
    /// </summary>
    public IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> canClose)
    {
        var own = _guards.AddCloseGuard(canClose);
        var inTheApp = _registry.AppGuards.AddCloseGuard(canClose);
        using (_gate.EnterScope())
        {
            _inTheApp.Add(inTheApp);
        }

        return new GuardRemoval(() =>
        {
            own.Dispose();
            inTheApp.Dispose();
            using (_gate.EnterScope())
            {
                _inTheApp.Remove(inTheApp);
            }
        });
    }

    /// <summary>
    /// Asks for the window's close: the last open window asks the app's guards as a quit, and the app ends when they
    /// allow; any other asks its own guards and, when they allow, releases its root and closes.
    /// </summary>
    /// <returns>Whether the close was allowed.</returns>
    public async Task<bool> RequestCloseAsync(CancellationToken cancellationToken)
    {
        if (_registry.IsLast(this))
        {
            return await _registry.AppGuards.RequestCloseAsync(cancellationToken);
        }

        if (!await _guards.AllowsCloseAsync(cancellationToken))
        {
            return false;
        }

        Volatile.Write(ref _closing, 1);
        Control.Release();
        Control.Close();
        return true;
    }

    /// <summary>
    /// The platform destroyed the window: it leaves the open windows and its guards leave the app's.
    /// </summary>
    public void Closed()
    {
        IDisposable[] inTheApp;
        using (_gate.EnterScope())
        {
            inTheApp = [.. _inTheApp];
            _inTheApp.Clear();
        }

        foreach (var guard in inTheApp)
        {
            guard.Dispose();
        }

        _registry.Drop(this);
    }
}
