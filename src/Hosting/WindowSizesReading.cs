using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Windows;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// Reads the sizes the window held last time, as a startup work of the host.
/// </summary>
/// <remarks>
/// The read runs synchronously inside its own task. A start that is already cancelled reads nothing and returns a
/// cancelled task.
/// </remarks>
internal sealed class WindowSizesReading(DesktopWindowSizes sizes) : IDesktopStartupWork
{
    /// <summary>The root route.</summary>
    private const string TheRoot = "/";

    public Task RunAsync(CancellationToken cancellationToken)
    {
        // Checking before the read means an already cancelled start leaves the recalled sizes
        // untouched.
        if (cancellationToken.IsCancellationRequested)
        {
            return Task.FromCanceled(cancellationToken);
        }

        // The read completes before the task is returned, so the work is done by the time a caller
        // awaits it.
        sizes.Recall(TheRoot);
        return Task.CompletedTask;
    }
}
