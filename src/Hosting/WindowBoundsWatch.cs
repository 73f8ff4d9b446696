using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Maui.Dispatching;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// Reports a window's settled bounds after it has stopped changing, the one instant the size or the position is
/// known while both are whole.
/// </summary>
/// <remarks>
/// The bounds land in two separate notifications that arrive in either order, and never move together, so neither is
/// read while the other is still in flight, and the size is not read while the user is still dragging it.
/// </remarks>
internal sealed class WindowBoundsWatch(IDispatcher dispatcher, Func<DesktopWindowBounds> read, Action<DesktopWindowBounds> placed, Action<DesktopWindowBounds> moved)
{
    /// <summary>How long the bounds must stop changing before they are read.</summary>
    public static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);

    private IDispatcherTimer? _quiet;
    /// <summary>
    /// Until LetGo, changes are ignored, so bounds reported while the window is still being built
    /// never start the timer.
    /// </summary>
    private bool _letGo;
    /// <summary>
    /// The first settled read goes to placed, every later one to moved.
    /// </summary>
    private bool _placedOnce;

    /// <summary>A position or a size change in flight, and a read now would be a transient half-result.</summary>
    public void Changed()
    {
        if (_letGo)
        {
            Wait();
        }
    }

    /// <summary>Starts watching, and reads the bounds once they have settled.</summary>
    public void LetGo()
    {
        _letGo = true;
        Wait();
    }

    /// <summary>Stops waiting, the host is closing and no placement is served after it leaves.</summary>
    public void Stop() => _quiet?.Stop();

    private void Wait()
    {
        if (_quiet is null)
        {
            _quiet = dispatcher.CreateTimer();
            _quiet.Interval = Quiet;
            _quiet.IsRepeating = false;
            // The timer is created once and reused, so only one Tick handler is ever attached.
            _quiet.Tick += (_, _) => Stayed();
        }

        // Stopping then starting restarts the quiet period, so a burst of changes yields one read
        // 300 ms after the last of them.
        _quiet.Stop();
        _quiet.Start();
    }

    private void Stayed()
    {
        DesktopWindowBounds bounds = read();
        if (_placedOnce)
        {
            moved(bounds);
        }
        else
        {
            _placedOnce = true;
            placed(bounds);
        }
    }
}
