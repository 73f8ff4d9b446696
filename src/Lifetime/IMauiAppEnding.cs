namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// The chrome's doors into the machine when a MAUI application's own ending is asked for: the
/// machine decides whether the application ends, whatever shows it.
/// </summary>
internal interface IMauiAppEnding
{
    /// <summary>
    /// The machine's Quit in case a MAUI menu ended the application itself.
    /// </summary>
    void Quit();

    /// <summary>
    /// The machine's answer about an asked ending.
    /// </summary>
    void Reply(bool allowed);

    /// <summary>
    /// The machine's BringToFront.
    /// </summary>
    void BringToFront();
}
