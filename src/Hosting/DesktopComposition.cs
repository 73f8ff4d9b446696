using Microsoft.Maui.Hosting;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// The one composition of the process: the <see cref="MauiApp"/> that may be begun early and that the launch takes.
/// </summary>
public static class DesktopComposition
{
    /// <summary>
    /// What was begun on this process.
    /// </summary>
    private static readonly SingleComposition OfTheProcess = new();

    /// <summary>
    /// Begins composing the process through <paramref name="compose"/>.
    /// </summary>
    /// <param name="compose">Builds the app.</param>
    public static void Begin(Func<MauiApp> compose)
    {
        ArgumentNullException.ThrowIfNull(compose);

        // Begin and Take share this one static composition, so what is begun here is what the
        // launch later takes.
        OfTheProcess.Begin(compose);
    }

    /// <summary>
    /// The app the launch hands to the page as its application, composed through <paramref name="compose"/>.
    /// </summary>
    public static MauiApp Take(Func<MauiApp> compose)
    {
        ArgumentNullException.ThrowIfNull(compose);

        return OfTheProcess.Take(compose);
    }
}
