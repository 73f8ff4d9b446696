namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// What the platform holds while the app's closing is decided.
/// </summary>
public interface IDesktopClosingActivity
{
    /// <summary>
    /// Begins the activity; disposing the answer ends it.
    /// </summary>
    IDisposable Begin();
}
