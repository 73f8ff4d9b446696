using Microsoft.Maui.Controls;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// Over the application of MAUI.
/// </summary>
internal sealed class MauiAppEnding : IMauiAppEnding
{
    /// <inheritdoc />
    public void Quit() => Application.Current?.Quit();

    /// <inheritdoc />
    public void Reply(bool allowed)
    {
        // MAUI offers nothing to answer here.
    }

    /// <inheritdoc />
    public void BringToFront()
    {
        // MAUI offers nothing to do here.
    }
}
