using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// The guards asked before an end: in turn, the first refusal answering for all; a guard that throws hands its
/// exception to the asker.
/// </summary>
/// <param name="end">The end a close runs once the guards allow it.</param>
/// <param name="logger">Where a quit that failed is written.</param>
public sealed partial class DesktopCloseGuards(Action end, ILogger logger)
{
    private readonly Lock _gate = new();
    private readonly List<Func<DesktopEnding, CancellationToken, Task<bool>>> _guards = [];
    private int _ending;

    /// <summary>
    /// Whether the guards allowed an end and it is under way.
    /// </summary>
    public bool Ending => Volatile.Read(in _ending) == 1;

    /// <summary>
    /// Whether any guard is held.
    /// </summary>
    public bool HasGuards
    {
        get
        {
            using (_gate.EnterScope())
            {
                return _guards.Count > 0;
            }
        }
    }

    /// <summary>
    /// Adds a guard asked whatever the ending; disposing the answer removes it.
    /// </summary>
    public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose)
    {
        ArgumentNullException.ThrowIfNull(canClose);
        return AddCloseGuard((_, cancellationToken) => canClose(cancellationToken));
    }

    /// <summary>
    /// Adds a guard told which ending it is asked about; disposing the answer removes it.
    /// </summary>
    public IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> canClose)
    {
        ArgumentNullException.ThrowIfNull(canClose);

        // Each guard is held in a wrapper of its own, so adding the same delegate twice removes one at a time.
        Func<DesktopEnding, CancellationToken, Task<bool>> guard = (ending, cancellationToken) => canClose(ending, cancellationToken);
        using (_gate.EnterScope())
        {
            _guards.Add(guard);
        }

        return new GuardRemoval(() =>
        {
            using (_gate.EnterScope())
            {
                _guards.Remove(guard);
            }
        });
    }

    /// <summary>
    /// Asks the guards about a quit, ending nothing.
    /// </summary>
    public Task<bool> AllowsCloseAsync(CancellationToken cancellationToken) => AllowsAsync(DesktopEnding.Quit, cancellationToken);

    /// <summary>
    /// Asks the guards about <paramref name="ending"/>; when all allow, the guards are ending and
    /// <paramref name="end"/> runs.
    /// </summary>
    public async Task<bool> RequestEndAsync(DesktopEnding ending, Func<Task> end, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(end);

        if (!await AllowsAsync(ending, cancellationToken))
        {
            return false;
        }

        Volatile.Write(ref _ending, 1);
        await end();
        return true;
    }

    /// <summary>
    /// Asks the guards about a quit; when all allow, the end this was made with runs.
    /// </summary>
    public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) =>
        RequestEndAsync(DesktopEnding.Quit, () =>
        {
            end();
            return Task.CompletedTask;
        }, cancellationToken);

    /// <summary>
    /// Starts <see cref="RequestCloseAsync"/> without waiting for it; a failure is logged.
    /// </summary>
    public void Quit() => _ = QuitAsync();

    private async Task QuitAsync()
    {
        try
        {
            await RequestCloseAsync(CancellationToken.None);
        }
        catch (Exception failure)
        {
            LogQuitFailed(logger, failure);
        }
    }

    private async Task<bool> AllowsAsync(DesktopEnding ending, CancellationToken cancellationToken)
    {
        Func<DesktopEnding, CancellationToken, Task<bool>>[] guards;
        using (_gate.EnterScope())
        {
            guards = [.. _guards];
        }

        foreach (var guard in guards)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!await guard(ending, cancellationToken))
            {
                return false;
            }
        }

        return true;
    }

    [LoggerMessage(Level = LogLevel.Error, Message = "Closing: the quit asked for failed.")]
    private static partial void LogQuitFailed(ILogger logger, Exception failure);
}
