namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// The platform's closing activity, held from the first request of a closing until its answer, or until the end.
/// </summary>
/// <param name="activity">The activity held.</param>
/// <param name="mainThread">Where the end runs.</param>
public sealed class DesktopClosing(IDesktopClosingActivity activity, IDesktopMainThread mainThread)
{
    private readonly Lock _gate = new();
    private IDisposable? _held;
    private int _holds;

    /// <summary>
    /// Counts the ends, so a request made before an end lets go of nothing after it.
    /// </summary>
    private int _ends;

    /// <summary>
    /// Holds the activity, beginning it at the first hold.
    /// </summary>
    public DesktopClosingRequest Request()
    {
        using (_gate.EnterScope())
        {
            if (_holds++ == 0)
            {
                _held = activity.Begin();
            }

            return new DesktopClosingRequest(this, _ends);
        }
    }

    /// <summary>
    /// Runs <paramref name="last"/> on the main thread, then ends the activity and every hold.
    /// </summary>
    public void End(Action last)
    {
        ArgumentNullException.ThrowIfNull(last);
        mainThread.Post(() =>
        {
            last();
            IDisposable? held;
            using (_gate.EnterScope())
            {
                held = _held;
                _held = null;
                _holds = 0;
                _ends++;
            }

            held?.Dispose();
        });
    }

    /// <summary>
    /// Runs <paramref name="action"/> on the main thread, leaving the holds as they are.
    /// </summary>
    public void OnMainThread(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        mainThread.Post(action);
    }

    /// <summary>
    /// Lets go of one hold made before the <paramref name="ends"/>-th end; the last hold ends the activity.
    /// </summary>
    internal void LetGo(int ends)
    {
        IDisposable? held = null;
        using (_gate.EnterScope())
        {
            if (ends != _ends || _holds == 0)
            {
                return;
            }

            if (--_holds == 0)
            {
                held = _held;
                _held = null;
            }
        }

        held?.Dispose();
    }
}
