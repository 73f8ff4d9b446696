namespace Jalronor.Sdk.Desktop.Maui.DependencyInjection;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

using Jalronor.Sdk.Composition.Development;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Maui.Files;
using Jalronor.Sdk.Desktop.Maui.Hosting;
using Jalronor.Sdk.Desktop.Maui.Links;
using Jalronor.Sdk.Desktop.Maui.Lifetime;
using Jalronor.Sdk.Desktop.Maui.Storage;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// Registers the MAUI desktop machine — what a <c>…-desktop-maui/Host.md</c> § The desktop machine
/// calls for.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Whether this build is a MAUI desktop build on a Mac.
    /// </summary>
    private const bool OnMacOS = false;

    /// <summary>
    /// Takes the system's own place for Debug builds and leaves the Mac-only registrations to the
    /// constant.
    /// </summary>
    public static IServiceCollection AddDesktopMauiMachine(this IServiceCollection services) =>
        AddDesktopMauiMachine(services, debugBuild: DebugBuildPlace.OfTheSystem);
    /// <summary>
    /// Registers the MAUI desktop machine's services on the application's collection: the platform
    /// adapters, the machine's own services, and the environment service stack that pairs with them.
    /// </summary>
    /// <param name="services">The application's <c>IServiceCollection</c>.</param>
    /// <param name="debugBuild">
    /// Where a Debug build finds this process's settings, manual and secrets; taken from
    /// <see cref="DebugBuildPlace.OfTheSystem"/> otherwise.
    /// </param>
    /// <returns>The <c>IServiceCollection</c> the machine has built up.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="services"/> is <see langword="null"/>.</exception>
    internal static IServiceCollection AddDesktopMauiMachine(this IServiceCollection services, DebugBuildPlace debugBuild) =>
        AddDesktopMauiMachine(services, debugBuild, OnMacOS);

    /// <summary>
    /// <see cref="AddDesktopMauiMachine(IServiceCollection, DebugBuildPlace)"/>, with what varies by
    /// desktop taken as arguments — <paramref name="onMacOS"/> gates the Mac-only registrations.
    /// </summary>
    /// <param name="services">The application's <c>IServiceCollection</c>.</param>
    /// <param name="debugBuild">
    /// Where a Debug build finds this process's settings, manual and secrets.
    /// </param>
    /// <param name="onMacOS">Whether this process is a MAUI desktop process on a Mac.</param>
    /// <returns>The <c>IServiceCollection</c> the machine has built up.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="services"/> is <see langword="null"/>.</exception>
    internal static IServiceCollection AddDesktopMauiMachine(this IServiceCollection services, DebugBuildPlace debugBuild, bool onMacOS)
    {
        ArgumentNullException.ThrowIfNull(services);
        _ = services.AddDesktopHostKind(DesktopHostKind.Maui);
        if (BuildFlavor.IsDebug)
        {
            // The folder is handed over as a delegate, not a path, so it is only worked out when
            // the folder is asked for.
            _ = services.AddSingleton<IAppDataFolder>(_ =>
                new MauiAppDataFolder(debugBuild.FolderOfTheBuild));
            // Debug builds keep secrets in memory only, so nothing a debug run stores outlives the
            // process or touches the platform's secure storage.
            _ = services.AddSingleton<ISecretStore, InMemorySecretStore>();
        }
        else
        {
            // Only release builds register the platform's secure storage, which the platform
            // secret store is expected to draw on.
            _ = services.AddSingleton<ISecureStorage>(SecureStorage.Default);
            _ = services.AddSingleton<IAppDataFolder>(static _ =>
                new MauiAppDataFolder());
            _ = services.AddSingleton<ISecretStore, MauiSecretStore>();
        }
        _ = services.AddSingleton<IExternalLinks, MauiExternalLinks>();
        _ = services.AddSingleton<IDesktopMainThread, MauiMainThread>();
        _ = services.AddSingleton<DesktopMainThreadWatch>();
        // The hosted service resolves the singleton registered above, so the host starts the same
        // watch instance other services get, not a second one; TryAddEnumerable keeps a repeat
        // call from adding it twice.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IHostedService, DesktopMainThreadWatch>(
            static provider => provider.GetRequiredService<DesktopMainThreadWatch>()));
        _ = services.AddDesktopMainThreadWatch();
        // TryAddEnumerable keeps one start per collection even if the machine is registered more
        // than once.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IMauiInitializeService, MainThreadWatchStart>());
        _ = services.AddSingleton<IFileDialogs>(static provider =>
            new MauiFileDialogs(FilePicker.Default, provider.GetRequiredService<IDesktopMainThread>()));
        _ = services.AddSingleton<IFileViewer, MauiFileViewer>();
        _ = services.AddDesktopMachineIo();
        // The lifetime is registered once by its concrete type and both interfaces resolve to it,
        // so relaunch and guarded end share one state.
        _ = services.AddSingleton<MauiDesktopLifetime>();
        _ = services.AddSingleton<IDesktopRelaunch>(static provider => provider.GetRequiredService<MauiDesktopLifetime>());
        _ = services.AddSingleton<IDesktopGuardedEnd>(static provider => provider.GetRequiredService<MauiDesktopLifetime>());
        // The interface resolves the concrete singleton, so both names reach the same window list.
        _ = services.AddSingleton<MauiDesktopWindows>();
        _ = services.AddSingleton<IDesktopWindows>(static provider => provider.GetRequiredService<MauiDesktopWindows>());
        // The window sizes, the startup work that reads them, and per window scope the chrome's
        // own window, or the chromeless one where there is none.
        _ = services.AddSingleton<DesktopWindowSizes>();
        // TryAddEnumerable keeps the sizes from being read twice at startup when registration
        // repeats.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IDesktopStartupWork, WindowSizesReading>());
        _ = services.AddDesktopWindowScope(
            static provider => provider.GetRequiredService<MauiDesktopLifetime>());
        // A scope without its own chrome window gets the shared chromeless instance, so this
        // service always resolves to a window rather than null.
        _ = services.AddScoped<IDesktopWindow>(static provider =>
            provider.GetRequiredService<DesktopWindowScope>().Chrome ?? ChromelessDesktopWindow.Instance);
        if (onMacOS)
        {
            _ = services.AddDesktopLastWelcome();
        }
        return services;
    }
}
