namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>
/// The welcome kept from the last run, handed out once at the start.
/// </summary>
public interface ILastWelcomeAtStart
{
    /// <summary>
    /// The welcome kept, the first time it is asked for; null afterwards, or when none was kept.
    /// </summary>
    LastWelcome? Take();
}
