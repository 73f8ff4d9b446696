namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// How long the main thread may stay stuck before <see cref="DesktopMainThreadWatch"/> warns; bound to the
/// configuration section <c>DesktopMainThreadWatch</c>.
/// </summary>
public sealed class DesktopMainThreadWatchOptions
{
    /// <summary>
    /// How long a ping may stay unanswered; positive, five seconds unless configured.
    /// </summary>
    public TimeSpan Threshold { get; set; } = TimeSpan.FromSeconds(5);
}
