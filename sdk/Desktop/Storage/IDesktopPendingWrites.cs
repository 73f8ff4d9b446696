namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// What the stores keep pending, written to their files before the program ends.
/// </summary>
public interface IDesktopPendingWrites
{
    /// <summary>
    /// Writes everything pending.
    /// </summary>
    Task FlushAsync(CancellationToken cancellationToken);
}
