namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// Work started as soon as the app is built.
/// </summary>
public interface IDesktopStartupWork
{
    /// <summary>
    /// Runs the work.
    /// </summary>
    Task RunAsync(CancellationToken cancellationToken);
}
