namespace Jalronor.Sdk.Desktop.Maui.DependencyInjection;

using System.Reflection;

using Microsoft.Extensions.Logging;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.UI.Windowing;

using Jalronor.Sdk.Composition.Development;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// Registers the desktop machine on a MAUI application (<c>Host.md</c> § The desktop machine).
/// </summary>
public static class MauiAppBuilderExtensions
{
    /// <summary>
    /// The assembly <see cref="UseDesktopDevFlow"/> reaches on Mac Catalyst.
    /// </summary>
    private const string DevFlowAssembly = "Jalronor.Sdk.Desktop.Maui.DevFlow";

    /// <summary>
    /// The <c>Jalronor.Sdk.Desktop.Maui.DevFlow.DesktopDevFlow</c> that assembly holds.
    /// </summary>
    private const string DevFlowEntryType = "Jalronor.Sdk.Desktop.Maui.DevFlow.DesktopDevFlow";

    /// <summary>
    /// The method on <c>Jalronor.Sdk.Desktop.Maui.DevFlow.DesktopDevFlow</c> it is invoked through.
    /// </summary>
    private const string DevFlowEntryMethod = "Use";

    /// <summary>
    /// Puts DevFlow on a MAUI application in a Mac Catalyst debug build. The adapter assembly is
    /// loaded reflectively by name, so it is not compiled into every build. A no-op off Mac
    /// Catalyst, off Debug builds, or where the adapter assembly has not been deployed.
    /// </summary>
    /// <param name="builder">The application's <c>MauiAppBuilder</c>.</param>
    /// <returns>The <c>MauiAppBuilder</c> the device has on.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="builder"/> is <see langword="null"/>.</exception>
    public static MauiAppBuilder UseDesktopDevFlow(this MauiAppBuilder builder)
    {
        // The null check comes before the build and platform gates, so a null builder throws even
        // where the method would otherwise do nothing.
        ArgumentNullException.ThrowIfNull(builder);
        if (BuildFlavor.IsDebug is false || OperatingSystem.IsMacCatalyst() is false)
        {
            return builder;
        }
        Assembly devFlow;
        try
        {
            // Only a missing assembly means the adapter was not deployed; any other load failure
            // is left to propagate.
            devFlow = Assembly.Load(DevFlowAssembly);
        }
        catch (FileNotFoundException)
        {
            return builder;
        }
        // Once the assembly is present, a missing entry type or method is an error rather than a
        // silent no-op, so a deployed but mismatched adapter is noticed.
        var entry = devFlow.GetType(DevFlowEntryType, throwOnError: true)!;
        var use = entry.GetMethod(
            DevFlowEntryMethod,
            BindingFlags.Public | BindingFlags.Static,
            [typeof(MauiAppBuilder)]);
        // The method is looked up by its exact parameter list, so an overload taking anything
        // other than a MauiAppBuilder is not matched.
        _ = (use ?? throw new InvalidOperationException(
                $"{DevFlowAssembly} has no public static {DevFlowEntryType}.{DevFlowEntryMethod}(MauiAppBuilder)."))
            .Invoke(null, [builder]);
        return builder;
    }

    /// <summary>
    /// Puts the desktop lifetime's lifecycle on a MAUI application: in Debug builds, the desktop
    /// lifetime's category is shown down to Debug level; and each window's close is offered to the
    /// lifetime — while the lifetime is not ending, a registered window that is not already closing
    /// and has guards has its close cancelled and requested again later.
    /// </summary>
    /// <param name="builder">The application's <c>MauiAppBuilder</c>.</param>
    /// <returns>The <c>MauiAppBuilder</c> the lifetime has on.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="builder"/> is <see langword="null"/>.</exception>
    public static MauiAppBuilder UseDesktopLifetime(this MauiAppBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        if (BuildFlavor.IsDebug)
        {
            _ = builder.Logging.AddFilter(
                typeof(MauiDesktopLifetime).FullName, LogLevel.Debug);
        }
        _ = builder.ConfigureLifecycleEvents(events =>
            events.AddWindows(windows => windows.OnWindowCreated(window =>
                window.AppWindow.Closing += (_, closing) =>
                {
                    // A close that arrives before any lifetime exists, or while the lifetime is
                    // already ending, is let through unchanged.
                    var lifetime = DesktopLifetimeHooks.Lifetime();
                    if (lifetime is null || lifetime.Ending)
                    {
                        return;
                    }
                    // The closing platform window is matched to a held window through its
                    // handler's platform view; a window with no handler never matches, and its
                    // close goes ahead.
                    var registered = DesktopLifetimeHooks.Window(held =>
                        ReferenceEquals(held.Handler?.PlatformView, window));
                    // A window already closing is let through, so the later close request this
                    // handler makes is not cancelled again.
                    if (registered is not null && registered.Closing is false && registered.HasGuards)
                    {
                        // The close is cancelled now and asked for again later, giving the guards
                        // a chance to agree before the window goes.
                        closing.Cancel = true;
                        DesktopLifetimeHooks.RequestCloseLater(lifetime, registered);
                    }
                })));
        return builder;
    }
}
