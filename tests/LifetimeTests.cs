/*
 * Drives the app's guarded ending from several sides. Most tests start a HostedApp and use the
 * registered IDesktopLifetime, IDesktopGuardedEnd and IDesktopRelaunch with close guards; the
 * others build MauiDesktopLifetime or DesktopCloseGuards directly, with a counting IMauiAppEnding
 * and a main thread that runs or holds what is posted. A write kept through DesktopMachineIo
 * before an ending is read back from disk afterwards, to show that the end waited for it.
 */
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Maui.Lifetime;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Jalronor.Sdk.Desktop.Maui.Tests;

/// <summary>
/// The app's guarded ending, through the machine AddDesktopMauiMachine registers, on the host.
/// </summary>
public sealed class LifetimeTests
{
    [Fact]
    public void AQuitRefusedLeavesTheAppAndOneAllowedFlushesTheWritesAndEndsIt()
    {
        using var app = HostedApp.Start();
        var lifetime = app.Get<IDesktopLifetime>();
        var pending = Path.Combine(app.Folder, "kept", "store.json");
        // Keep hands the write to the machine's IO; the read at the end shows it was on disk by
        // the time the host quit.
        app.Get<DesktopMachineIo>().Keep(pending, "{}");

        // A guard answering false refuses, so the request answers false and the app keeps running;
        // disposing the registration drops that guard, so the next guard decides alone.
        var refusal = lifetime.AddCloseGuard(_ => Task.FromResult(false));
        Assert.False(app.Await(lifetime.RequestCloseAsync(default)));
        refusal.Dispose();
        _ = lifetime.AddCloseGuard(_ => Task.FromResult(true));
        // Quit returns at once, so the main loop has to run until the host reports that it
        // quitted.
        lifetime.Quit();
        app.RunUntil(() => app.Host.Quitted);

        Assert.Equal("{}", File.ReadAllText(pending));
    }

    [Fact]
    public void AGuardedEndRunsOnlyWhenAllowedAndAfterTheWritesAreFlushed()
    {
        using var app = HostedApp.Start();
        var end = app.Get<IDesktopGuardedEnd>();
        var pending = Path.Combine(app.Folder, "store.json");
        app.Get<DesktopMachineIo>().Keep(pending, "{}");
        // The guard captures allow, so setting it later changes the answer to the next request
        // without registering again.
        var allow = false;
        _ = app.Get<IDesktopLifetime>().AddCloseGuard(_ => Task.FromResult(allow));

        // The end action throws if it runs, so a plain false answer shows it never ran while the
        // guard refused.
        Assert.False(app.Await(end.RequestEndAsync(DesktopEnding.Quit, () => throw new InvalidOperationException("ended"), default)));
        allow = true;
        var flushedFirst = false;
        Assert.True(app.Await(end.RequestEndAsync(DesktopEnding.Quit, () =>
        {
            // Checking the file inside the end action shows that the pending write was flushed
            // before the action ran.
            flushedFirst = File.Exists(pending);
            return Task.CompletedTask;
        }, default)));
        Assert.True(flushedFirst);
    }

    [Fact]
    public void ARelaunchAskedOfRelaunchAwareGuardsStartsTheCommandAndEndsTheApp()
    {
        using var app = HostedApp.Start();
        var told = Path.Combine(app.Folder, "told.txt");
        var fake = Directory.CreateDirectory(Path.Combine(app.Folder, "fake")).FullName;
        // A shell script named powershell.exe that prints each argument on its own line into
        // told.txt; with its folder first on PATH, it is the program the relaunch command starts.
        File.WriteAllText(Path.Combine(fake, "powershell.exe"), $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{told}'\n");
        // Without the execute bit, starting the script would fail.
        File.SetUnixFileMode(Path.Combine(fake, "powershell.exe"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // PATH is process-wide, so it is saved here and restored in the finally block for the
        // tests that run later.
        var path = Environment.GetEnvironmentVariable("PATH");
        HostedApp.OnPath(fake);
        List<DesktopEnding> asked = [];
        // This guard also receives the ending's kind; the first request makes asked.Count 1 and is
        // refused, and the second makes it 2 and is allowed.
        _ = app.Get<IDesktopLifetime>().AddCloseGuard((ending, _) =>
        {
            asked.Add(ending);
            return Task.FromResult(asked.Count > 1);
        });
        var relaunch = app.Get<IDesktopRelaunch>();

        try
        {
            Assert.True(relaunch.CanRelaunch);
            Assert.False(app.Await(relaunch.RequestRelaunchAsync(default)));
            Assert.True(app.Await(relaunch.RequestRelaunchAsync(default)));
            // Waits for the quit and for told.txt, because the command runs as a separate process.
            app.RunUntil(() => app.Host.Quitted && File.Exists(told));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }

        Assert.Equal([DesktopEnding.Relaunch, DesktopEnding.Relaunch], asked);
        // The trailing space stops a longer id from matching: for id 42 the text "-Id 420" does
        // not contain "-Id 42 ".
        Assert.Contains($"Wait-Process -Id {Environment.ProcessId} ", File.ReadAllText(told));
        Assert.Contains($"Start-Process -FilePath '{Environment.ProcessPath}'", File.ReadAllText(told));
    }

    [Fact]
    public void ClosingTheLastWindowFlushesAndQuitsOnce()
    {
        using var app = HostedApp.Start();
        var pending = Path.Combine(app.Folder, "store.json");
        app.Get<DesktopMachineIo>().Keep(pending, "{}");

        // Closes the only window as a user would.
        app.Host.CloseAsUser(app.Windows[0]);
        app.RunUntil(() => app.Host.Quitted);

        Assert.Empty(app.Windows);
        Assert.True(File.Exists(pending));
        var ending = new Ending();
        // A second lifetime built directly, with an inline main thread and a counting ending,
        // checks that ending after the last window quits only once.
        var lifetime = new MauiDesktopLifetime(NullLogger<MauiDesktopLifetime>.Instance, new InlineMainThread(), null, ending);
        lifetime.EndAfterTheLastWindow();
        lifetime.EndAfterTheLastWindow();
        // Polls for up to five seconds, so that a quit made on another thread is still counted.
        SpinWait.SpinUntil(() => ending.Quits > 0, 5000);
        Assert.Equal(1, ending.Quits);
    }

    [Fact]
    public void AGuardThatThrowsHandsItsExceptionToTheAsker()
    {
        // The end callback throws InvalidOperationException, so reaching it would fail the
        // TimeoutException check below.
        var guards = new DesktopCloseGuards(() => throw new InvalidOperationException("ended"), NullLogger.Instance);
        _ = guards.AddCloseGuard(_ => throw new TimeoutException("asked"));

        // The guard's own exception reaches the caller, and Ending stays false afterwards.
        Assert.Throws<TimeoutException>(() => guards.RequestCloseAsync(default).GetAwaiter().GetResult());
        Assert.False(guards.Ending);
    }

    [Fact]
    public void ASecondTerminationQuestionWhileOneIsPendingIsRefused()
    {
        // The held main thread keeps posted actions without running them, so the first question
        // stays pending.
        var mainThread = new HeldMainThread();
        var lifetime = new MauiDesktopLifetime(NullLogger<MauiDesktopLifetime>.Instance, mainThread, null, new Ending());

        // The first question answers Later and posts one action; while that action has not run, a
        // second question answers Cancel and posts nothing.
        Assert.Equal(TerminationReply.Later, lifetime.ShouldTerminate());
        Assert.Equal(TerminationReply.Cancel, lifetime.ShouldTerminate());
        Assert.Single(mainThread.Posted);
    }

    private sealed class Ending : IMauiAppEnding
    {
        /// <summary>
        /// Incremented through Interlocked, since Quit may run on a different thread from the one
        /// that reads the count.
        /// </summary>
        public int Quits;

        public void Quit() => Interlocked.Increment(ref Quits);

        public void Reply(bool allowed)
        {
        }

        public void BringToFront()
        {
        }
    }

    private sealed class HeldMainThread : IDesktopMainThread
    {
        public List<Action> Posted { get; } = [];

        public bool IsCurrent => true;

        public void Post(Action action) => Posted.Add(action);
    }
}
