namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// The app's guarded end: a quit or a close goes ahead only when every close guard allows it.
/// </summary>
public interface IDesktopLifetime
{
    /// <summary>
    /// Asks for the app's end without waiting for the answer.
    /// </summary>
    void Quit();

    /// <summary>
    /// Asks for the app's end; true when the guards allowed it and the app ends.
    /// </summary>
    Task<bool> RequestCloseAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Adds a guard asked before every end; disposing the answer removes it.
    /// </summary>
    IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose);

    /// <summary>
    /// Adds a guard told which ending it is asked about; disposing the answer removes it.
    /// </summary>
    IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> canClose);
}
