namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// Ends the app and starts it again.
/// </summary>
public interface IDesktopRelaunch
{
    /// <summary>
    /// Whether the app knows how to start itself again.
    /// </summary>
    bool CanRelaunch { get; }

    /// <summary>
    /// Asks the guards for a relaunch; when they allow, the app starts again and ends. False when refused or when it
    /// cannot relaunch.
    /// </summary>
    Task<bool> RequestRelaunchAsync(CancellationToken cancellationToken);
}
