namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// The app's main thread.
/// </summary>
public interface IDesktopMainThread
{
    /// <summary>
    /// Whether the calling thread is the main thread.
    /// </summary>
    bool IsCurrent { get; }

    /// <summary>
    /// Runs <paramref name="action"/> on the main thread, later.
    /// </summary>
    void Post(Action action);
}
