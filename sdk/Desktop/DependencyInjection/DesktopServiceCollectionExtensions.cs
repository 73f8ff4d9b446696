using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Welcome;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>
/// Registers the desktop machine's shared services.
/// </summary>
public static class DesktopServiceCollectionExtensions
{
    /// <summary>
    /// The configuration section the main thread's watch is bound to.
    /// </summary>
    private const string MainThreadWatchSection = "DesktopMainThreadWatch";

    /// <summary>
    /// Registers which host runs the app.
    /// </summary>
    public static IServiceCollection AddDesktopHostKind(this IServiceCollection services, DesktopHostKind kind) =>
        services.AddSingleton(kind);

    /// <summary>
    /// Registers the options of <see cref="DesktopMainThreadWatch"/>, bound to the configuration and validated at the
    /// start: the threshold must be positive.
    /// </summary>
    public static IServiceCollection AddDesktopMainThreadWatch(this IServiceCollection services)
    {
        _ = services.AddOptions<DesktopMainThreadWatchOptions>()
            .BindConfiguration(MainThreadWatchSection)
            .Validate(options => options.Threshold > TimeSpan.Zero, $"{MainThreadWatchSection}:Threshold must be positive.")
            .ValidateOnStart();
        return services;
    }

    /// <summary>
    /// Registers <see cref="DesktopMachineIo"/>, which is also what the app flushes before it ends.
    /// </summary>
    public static IServiceCollection AddDesktopMachineIo(this IServiceCollection services) =>
        services.AddSingleton<DesktopMachineIo>()
            .AddSingleton<IDesktopPendingWrites>(static provider => provider.GetRequiredService<DesktopMachineIo>());

    /// <summary>
    /// Registers the window each scope belongs to, and a scoped <see cref="IDesktopLifetime"/>: its quit and close
    /// are <paramref name="appLifetime"/>'s, its guards go to the scope's window, or to the app's without one.
    /// </summary>
    public static IServiceCollection AddDesktopWindowScope(this IServiceCollection services, Func<IServiceProvider, IDesktopLifetime> appLifetime)
    {
        ArgumentNullException.ThrowIfNull(appLifetime);
        return services.AddScoped<DesktopWindowScope>()
            .AddScoped<IDesktopLifetime>(provider =>
                new WindowScopedLifetime(appLifetime(provider), provider.GetRequiredService<DesktopWindowScope>()));
    }

    /// <summary>
    /// Registers the welcome kept in the app data folder by the last run, handed out once at the start.
    /// </summary>
    public static IServiceCollection AddDesktopLastWelcome(this IServiceCollection services) =>
        services.AddSingleton<ILastWelcomeAtStart>(static provider =>
            new LastWelcomeAtStart(provider.GetRequiredService<IAppDataFolder>()));
}
