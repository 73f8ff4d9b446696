using System.Collections.Concurrent;
using System.Globalization;
using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Maui.ApplicationModel;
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
        using var app = HostedApp.Start(builder => builder.Services.AddSingleton<IDesktopStartupWork>(new Work(ran)));

        var window = Assert.Single(app.Windows);
        Assert.Equal("Tests", window.Title);
        app.RunUntil(() => !TestRoot.Rendered.IsEmpty && ran.Task.IsCompleted);
        var version = AppInfo.Current.Version;
        Assert.Equal($"{version.Major}.{Math.Max(version.Minor, 0)}.{Math.Max(version.Build, 0)}",
            app.Get<IConfiguration>()["DesktopUpdates:CurrentVersion"]);
        Assert.Equal("en-GB", CultureInfo.CurrentCulture.Name);
        Assert.Equal("en-GB", CultureInfo.DefaultThreadCurrentUICulture?.Name);
    }

    [Fact]
    public void AThresholdThatIsNotPositiveFailsTheBuild()
    {
        var failure = Assert.Throws<OptionsValidationException>(() => HostedApp.Start(builder =>
            builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["DesktopMainThreadWatch:Threshold"] = "00:00:00" })));
        Assert.Contains("Threshold", failure.Message);
    }

    [Fact]
    public void AStuckMainThreadIsWarnedOfAndItsRecoveryTold()
    {
        using var app = HostedApp.Start();
        var held = new HeldMainThread();
        var watch = new DesktopMainThreadWatch(held, Options.Create(new DesktopMainThreadWatchOptions { Threshold = TimeSpan.FromMilliseconds(100) }),
            app.Get<ILogger<DesktopMainThreadWatch>>());
        HostedApp.Logged.Clear();

        watch.StartAsync(default);
        Assert.True(SpinWait.SpinUntil(() => HostedApp.Logged.Any(line => line.StartsWith("Warning: Main thread: no answer")), 5000));
        held.Answer();
        Assert.True(SpinWait.SpinUntil(() => HostedApp.Logged.Any(line => line.Contains("answered again")), 5000));
        watch.StopAsync(default);
    }

    /// <summary>A main thread that holds what is posted until it is told to answer.</summary>
    private sealed class HeldMainThread : IDesktopMainThread
    {
        private readonly ConcurrentQueue<Action> _posted = new();

        public bool IsCurrent => false;

        public void Post(Action action) => _posted.Enqueue(action);

        public void Answer()
        {
            while (_posted.TryDequeue(out var action))
            {
                action();
            }
        }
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
