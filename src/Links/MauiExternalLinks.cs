using Jalronor.Sdk.Desktop.Links;
using Microsoft.Maui.ApplicationModel;

namespace Jalronor.Sdk.Desktop.Maui.Links;

/// <summary>
/// The links and files over MAUIs Launcher.
/// </summary>
/// <remarks>
/// The Launcher is called on the main thread.
/// </remarks>
public sealed class MauiExternalLinks : IExternalLinks
{
    /// <inheritdoc />
    public async Task OpenAsync(Uri address, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(address);
        cancellationToken.ThrowIfCancellationRequested();

        // The Launcher runs on the main thread, whichever thread calls; the token is not passed
        // on, so an open in progress is not cancelled.
        var opened = await MainThread.InvokeOnMainThreadAsync(() => Launcher.Default.OpenAsync(address));
        // False means the system found nothing to open with; it is turned into an exception so
        // callers need not check a result.
        if (!opened)
        {
            throw new InvalidOperationException($"The system opened nothing for '{address}'.");
        }
    }
}
