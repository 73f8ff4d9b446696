namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// An end of the caller's own, run only once the close guards allow it.
/// </summary>
public interface IDesktopGuardedEnd
{
    /// <summary>
    /// Asks the guards about <paramref name="ending"/>; when they allow, runs <paramref name="end"/> and answers true.
    /// </summary>
    Task<bool> RequestEndAsync(DesktopEnding ending, Func<Task> end, CancellationToken cancellationToken);
}
