using System.Collections.Concurrent;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Maui.DependencyInjection;
using Jalronor.Sdk.Desktop.Maui.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Hosting;
using WindowsHostStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalronor.Sdk.Desktop.Maui.Tests;

/// <summary>
/// An app composed as the example composes one, with its Debug place in a folder of its own, started on the Windows
/// host stand-in on the test's thread.
/// </summary>
internal sealed class HostedApp : IDisposable
{
    static HostedApp()
    {
        // The main loop blocks the test's thread, a pool thread, as a UI thread is blocked; with as few pool threads
        // as this machine's two cores, timers and continuations would wait for the pool to grow.
        ThreadPool.GetMinThreads(out var workers, out var completions);
        ThreadPool.SetMinThreads(Math.Max(workers, 16), completions);
        // The stand-in programs (explorer.exe, xdg-open, powershell.exe) come first on PATH, as the README says.
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "bin")))
        {
            folder = folder.Parent!;
        }

        OnPath(Path.Combine(folder.FullName, "stubs", "bin"));
    }

    private HostedApp(string folder, WindowsHost host)
    {
        Folder = folder;
        Host = host;
    }

    /// <summary>The folder the app's Debug place is rooted in.</summary>
    public string Folder { get; }

    public WindowsHost Host { get; }

    /// <summary>What the app logged.</summary>
    public static ConcurrentQueue<string> Logged { get; } = new();

    /// <summary>Starts the app, its data under <paramref name="folder"/> (a new one unless given).</summary>
    public static HostedApp Start(Action<MauiAppBuilder>? configure = null, string? folder = null)
    {
        folder ??= Directory.CreateTempSubdirectory("hosted-app").FullName;
        DebugBuildPlace place = new() { AppsFolder = () => folder, ApplicationId = () => "Tests", BuildFolder = () => "build" };
        TestRoot.Reset();
        var host = WindowsHost.Start(() =>
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseDesktopApp<TestRoot>(new DesktopWindowOptions { Title = _ => "Tests" })
                .ReadEmbeddedSettings(typeof(HostedApp).Assembly)
                .UseDesktopLifetime();
            builder.Logging.AddProvider(new QueueLogger());
            builder.Services.AddDesktopMauiMachine(place);
            configure?.Invoke(builder);
            return builder.BuildDesktopApp();
        });
        return new HostedApp(folder, host);
    }

    /// <summary>Puts <paramref name="folder"/> first on PATH.</summary>
    public static void OnPath(string folder) =>
        Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

    public T Get<T>()
        where T : notnull => Host.App.Services.GetRequiredService<T>();

    public IReadOnlyList<Microsoft.Maui.Controls.Window> Windows => Microsoft.Maui.Controls.Application.Current!.Windows;

    /// <summary>Runs the main loop until <paramref name="done"/> holds; fails after ten seconds.</summary>
    public void RunUntil(Func<bool> done) => Assert.True(Host.RunUntil(done, TimeSpan.FromSeconds(10)), "timed out");

    /// <summary>Runs the main loop for <paramref name="milliseconds"/>.</summary>
    public void RunFor(int milliseconds) => Host.RunUntil(static () => false, TimeSpan.FromMilliseconds(milliseconds));

    /// <summary>Runs the main loop until <paramref name="task"/> ends, and answers its result.</summary>
    public T Await<T>(Task<T> task)
    {
        RunUntil(() => task.IsCompleted);
        return task.GetAwaiter().GetResult();
    }

    public void Await(Task task) => Await(task.ContinueWith(done => { done.GetAwaiter().GetResult(); return true; }, TaskScheduler.Default));

    public void Dispose() => Get<DesktopMainThreadWatch>().StopAsync(default);

    private sealed class QueueLogger : ILoggerProvider, ILogger
    {
        public ILogger CreateLogger(string categoryName) => this;

        public IDisposable? BeginScope<TState>(TState state)
            where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            Logged.Enqueue($"{logLevel}: {formatter(state, exception)}");

        public void Dispose()
        {
        }
    }
}

/// <summary>A main thread that runs what is posted at once, on the poster's thread.</summary>
internal sealed class InlineMainThread : IDesktopMainThread
{
    public bool IsCurrent => true;

    public void Post(Action action) => action();
}
