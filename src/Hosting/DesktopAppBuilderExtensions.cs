using System.Globalization;
using System.Reflection;
using Jalronor.Sdk.Composition.Development;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Localization.DependencyInjection;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// What the desktop app adds to the <see cref="MauiAppBuilder"/> it owns: the MAUI application and its windows, the Blazor
/// component each window's page is rooted at, the settings embedded in the app, and the version running.
/// </summary>
public static class DesktopAppBuilderExtensions
{
    /// <summary>
    /// The configuration key the version running is put under by <see cref="BuildDesktopApp(MauiAppBuilder)"/>.
    /// </summary>
    private const string CurrentVersionKey = "DesktopUpdates:CurrentVersion";

    /// <summary>
    /// Makes the builder the desktop application's: the MAUI application drawing its own windows, each a page rendering
    /// <typeparamref name="TRoot"/> through a Blazor WebView, with the WebView's developer tools and debug logging in debug builds.
    /// </summary>
    /// <typeparam name="TRoot">The component the window's one page hosts.</typeparam>
    /// <param name="builder">The builder in hand.</param>
    /// <param name="window">Where the one window opens, how small it may be, and the title a module gives it.</param>
    public static MauiAppBuilder UseDesktopApp<TRoot>(this MauiAppBuilder builder, DesktopWindowOptions window)
        where TRoot : Microsoft.AspNetCore.Components.IComponent
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(window);

        var root = new DesktopRootComponent { Type = typeof(TRoot) };

        builder.UseMauiApp(services => new DesktopMauiApplication(services, window, root));

        builder.Services.AddMauiBlazorWebView();

        if (BuildFlavor.IsDebug)
        {
            builder.Services.AddBlazorWebViewDeveloperTools();
            builder.Logging.AddDebug();
        }

        return builder;
    }

    /// <summary>
    /// Gives the builder the settings embedded in <paramref name="assembly"/>, found by the assembly's name: the default
    /// settings first, then the production settings outside debug builds.
    /// </summary>
    /// <returns>The same builder, in the order things are called on it.</returns>
    public static MauiAppBuilder ReadEmbeddedSettings(this MauiAppBuilder builder, Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(assembly);

        var stem = assembly.GetName().Name;

        // Later configuration sources win, so the production settings added after these override
        // any key both files hold.
        Read(builder.Configuration, assembly, stem + ".appsettings.json");

        if (!BuildFlavor.IsDebug)
        {
            Read(builder.Configuration, assembly, stem + ".appsettings.Production.json");
        }

        return builder;
    }

    /// <summary>
    /// Builds the desktop application with the version the process is running.
    /// </summary>
    public static MauiApp BuildDesktopApp(this MauiAppBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        return builder.BuildDesktopApp(VersionRunning);
    }

    /// <summary>
    /// <see cref="BuildDesktopApp(MauiAppBuilder)"/> with the version running given by <paramref name="versionRunning"/>.
    /// </summary>
    internal static MauiApp BuildDesktopApp(this MauiAppBuilder builder, Func<string> versionRunning)
        => builder.BuildDesktopApp(versionRunning, initializeAtLaunch: false);

    /// <summary>
    /// <see cref="BuildDesktopApp(MauiAppBuilder, Func{string})"/>, with the launch initialization deferred to the launch when
    /// <paramref name="initializeAtLaunch"/> is set.
    /// </summary>
    internal static MauiApp BuildDesktopApp(this MauiAppBuilder builder, Func<string> versionRunning, bool initializeAtLaunch)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // Deferral changes the service collection, so it has to happen before Build fixes it.
        if (initializeAtLaunch)
        {
            LaunchInitialization.Defer(builder.Services);
        }

        var settings = new Dictionary<string, string?>
        {
            [CurrentVersionKey] = versionRunning(),
        };

        // Added after any source already on the builder, so this value wins over a CurrentVersion
        // key those hold.
        builder.Configuration.AddInMemoryCollection(settings);

        var app = builder.Build();

        // Validation runs before the startup work starts, so a failing check throws out of the
        // build with nothing begun.
        app.Services.GetRequiredService<IStartupValidator>().Validate();
        // The desktop's startup work begins as soon as the app is built.
        DesktopStartupWork.Start(app.Services);

        // The culture is applied before any page or window title is produced. It runs off the calling thread and is waited for
        // here.
        Task.Run(() => app.Services.UseJalronorCultureAsync().AsTask()).GetAwaiter().GetResult();

        return app;
    }

    private static void Read(IConfigurationBuilder configuration, Assembly assembly, string name)
    {
        // Resource names are the assembly name plus the file name, e.g. "App.appsettings.json"; a
        // missing one fails the launch rather than running without settings.
        using var stream = assembly.GetManifestResourceStream(name)
            ?? throw new InvalidOperationException($"The settings '{name}' are not embedded in the app.");

        configuration.AddJsonStream(stream);
    }

    private static string VersionRunning()
    {
        var version = AppInfo.Current.Version;

        // Version leaves unset parts at -1; they are floored to zero, so 2.-1.-1 gives "2.0.0".
        // The invariant culture keeps the digits and dots the same on every locale.
        return string.Create(CultureInfo.InvariantCulture, $"{version.Major}.{Math.Max(version.Minor, 0)}.{Math.Max(version.Build, 0)}");
    }
}
