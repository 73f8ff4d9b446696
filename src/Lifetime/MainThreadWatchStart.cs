using System;
using System.Threading;
using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// Starts the watch of the main thread once MAUI initializes its services; the shared code has
/// no MAUI reference.
/// </summary>
internal sealed class MainThreadWatchStart : IMauiInitializeService
{
    /// <inheritdoc />
    public void Initialize(IServiceProvider services)
        => services.GetRequiredService<DesktopMainThreadWatch>().StartAsync(CancellationToken.None);
}
