/*
 * Composes and starts hosted apps, some with an extra service or configuration value, and checks
 * the first window's title, the current version in configuration, the culture, startup work, a
 * welcome kept from the last run, the validation of the watch's threshold and the main-thread
 * watch's warnings.
 */
using System.Globalization;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Preview;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace Jalronor.Sdk.Desktop.Maui.Tests;

/// <summary>
/// Composing and starting the app on the host.
/// </summary>
public sealed class StartTests
{
    [Fact]
    public void TheAppStartsWithItsFirstWindowSettingsVersionCultureAndStartupWork()
    {
        TaskCompletionSource ran = new();
        // Registered as IDesktopStartupWork, the work completes ran when it runs.
        using var app = HostedApp.Start(builder => builder.Services.AddSingleton<IDesktopStartupWork>(new Work(ran)));

        var window = Assert.Single(app.Windows);
        Assert.Equal("Tests", window.Title);
        // Rendering and startup work happen after Start returns, so the main loop runs until both
        // have happened.
        app.RunUntil(() => !TestRoot.Rendered.IsEmpty && ran.Task.IsCompleted);
        var version = AppInfo.Current.Version;
        // System.Version gives -1 for an unset part, and Math.Max turns it into 0: version 1.2
        // with no build reads "1.2.0".
        Assert.Equal($"{version.Major}.{Math.Max(version.Minor, 0)}.{Math.Max(version.Build, 0)}",
            app.Get<IConfiguration>()["DesktopUpdates:CurrentVersion"]);
        Assert.Equal("en-GB", CultureInfo.CurrentCulture.Name);
        Assert.Equal("en-GB", CultureInfo.DefaultThreadCurrentUICulture?.Name);
    }

    [Fact]
    public void TheFirstWindowAtTheRootOpensOnTheWelcomeKeptByTheLastRun()
    {
        var folder = Directory.CreateTempSubdirectory("hosted-app").FullName;
        // Writes last-welcome.json into the same Debug data folder that Start will use for this
        // folder, so the app finds it on its first run.
        var data = Directory.CreateDirectory(new DebugBuildAppDataFolder(folder, "Tests", "build").Path).FullName;
        File.WriteAllText(Path.Combine(data, "last-welcome.json"), """{"Html":"<p>kept</p>","RootClasses":"dark"}""");
        using var app = HostedApp.Start(builder => builder.Services.AddDesktopLastWelcome(), folder);

        var view = app.Windows[0].Page!.GetVisualTreeDescendants().OfType<BlazorWebView>().Single();
        // The kept welcome arrives as the one script that runs first in each document of the
        // WebView2 behind the BlazorWebView.
        var script = Assert.Single(((WebView2)view.Handler!.PlatformView!).CoreWebView2.ScriptsOnDocumentCreated);
        Assert.Contains("\\u003Cp\\u003Ekept", script);
    }

    [Fact]
    public void AThresholdThatIsNotPositiveFailsTheBuild()
    {
        // A zero threshold fails validation inside Start itself, so there is no app left to
        // dispose.
        var failure = Assert.Throws<OptionsValidationException>(() => HostedApp.Start(builder =>
            builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["DesktopMainThreadWatch:Threshold"] = "00:00:00" })));
        Assert.Contains("Threshold", failure.Message);
    }

    [Fact]
    public void AStuckMainThreadIsWarnedOfAndItsRecoveryTold()
    {
        using var app = HostedApp.Start(builder =>
            builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["DesktopMainThreadWatch:Threshold"] = "00:00:00.2" }));
        // Logged is static and kept across apps, so earlier lines are dropped before this test
        // looks.
        HostedApp.Logged.Clear();

        // Blocks the main thread for 800 ms, four times the 200 ms threshold, so the watch warns
        // first and then reports that the thread answered again.
        app.Host.Post(() => Thread.Sleep(800));
        app.RunUntil(() => HostedApp.Logged.Any(line => line.Contains("answered again")));

        Assert.Contains(HostedApp.Logged, line => line.StartsWith("Warning: Main thread: no answer for 200 ms"));
    }

    private sealed class Work(TaskCompletionSource ran) : IDesktopStartupWork
    {
        public Task RunAsync(CancellationToken cancellationToken)
        {
            ran.SetResult();
            return Task.CompletedTask;
        }
    }
}
