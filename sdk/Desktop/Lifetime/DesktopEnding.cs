namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// How the app ends.
/// </summary>
public enum DesktopEnding
{
    /// <summary>
    /// The app quits.
    /// </summary>
    Quit,

    /// <summary>
    /// The app ends to start again.
    /// </summary>
    Relaunch,
}
