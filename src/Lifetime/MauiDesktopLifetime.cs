using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// How the termination of the application of MAUI is understood on the desktops.
/// </summary>
/// <remarks>
/// The termination arrives asynchronously: Quit returns, while the application of MAUI still
/// runs and can be saved. The engine holds the ending back until the guards permitted the
/// close, routes close requests of windows, and may relaunch once no guard objects.
///
/// The store decision runs on the main thread.
/// </remarks>
public sealed partial class MauiDesktopLifetime : IDesktopLifetime, IDesktopRelaunch, IDesktopGuardedEnd
{
    // States of the pending writes.
    private const int Writing = 1;
    /// <summary>
    /// Written is set even when the writes failed, so a failed write never keeps termination
    /// refused.
    /// </summary>
    private const int Written = 2;

    private readonly DesktopCloseGuards _guards;
    private readonly DesktopRelaunch _relaunch;
    private readonly ILogger<MauiDesktopLifetime> _logger;
    private readonly IDesktopMainThread _mainThread;
    private readonly IMauiAppEnding _app;
    private readonly IDesktopPendingWrites? _pendingWrites;
    private readonly DesktopClosing _closing;

    // Set once the close is decided; Ending then describes the ending itself.
    private int _ending;
    /// <summary>
    /// Each counter below is a 0/1 flag read and set through Interlocked or Volatile, since the
    /// platform may ask on another thread.
    /// </summary>
    private int _ended;
    private int _writing;
    /// <summary>
    /// Set while one platform termination question waits for its later answer; AnswerTermination
    /// clears it.
    /// </summary>
    private int _terminationPending;

    /// <param name="logger">Where the decisions are written, at debug.</param>
    /// <param name="mainThread">What tells the main thread apart from the others; the decisions of the stores ask it, which thread the termination came on.</param>
    /// <param name="pendingWrites">What the stores kept pending, written to their files before the program ends; without it, the ending writes nothing.</param>
    public MauiDesktopLifetime(ILogger<MauiDesktopLifetime> logger, IDesktopMainThread mainThread, IDesktopPendingWrites? pendingWrites = null)
        : this(logger, mainThread, pendingWrites, new MauiAppEnding())
    {
    }

    /// <param name="app">What lives the end of the program belongs to; the seam the tests stop at instead of the Quit of MAUIs application.</param>
    internal MauiDesktopLifetime(ILogger<MauiDesktopLifetime> logger, IDesktopMainThread mainThread, IDesktopPendingWrites? pendingWrites, IMauiAppEnding app)
    {
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(mainThread);
        ArgumentNullException.ThrowIfNull(app);

        _logger = logger;
        _mainThread = mainThread;
        _app = app;
        _pendingWrites = pendingWrites;
        // The guards get End as the call that follows an allowed close, and relaunch shares the
        // same guards and ending.
        _closing = new DesktopClosing(new MauiClosingActivity(), _mainThread);
        _guards = new DesktopCloseGuards(End, logger);
        _relaunch = DesktopRelaunch.OfProcess(_guards, RelaunchCommand(), Start, End);
    }

    /// <inheritdoc />
    public bool CanRelaunch => _relaunch.CanRelaunch;

    internal bool HasGuards => _guards.HasGuards;

    internal DesktopCloseGuards Guards => _guards;

    /// <summary>
    /// Ending is true once this class decided the close or the guards themselves are ending.
    /// </summary>
    internal bool Ending => Volatile.Read(in _ending) == 1 || _guards.Ending;

    /// <inheritdoc />
    /// <remarks>
    /// Held guards veto here: whoever asks for the close is offered the alert, and a save
    /// guard asks to save on the way out.
    /// </remarks>
    public void Quit() => _guards.Quit();

    /// <inheritdoc />
    public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) => _guards.RequestCloseAsync(cancellationToken);

    /// <remarks>
    /// The pending writes of the stores are written before the given end runs.
    /// </remarks>
    public Task<bool> RequestEndAsync(DesktopEnding ending, Func<Task> end, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(end);

        return _guards.RequestEndAsync(ending, async () =>
        {
            // The stores are written before the caller's end runs, so their changes reach disk
            // before the program goes.
            await WritePendingAsync();
            await end();
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<bool> RequestRelaunchAsync(CancellationToken cancellationToken) => _relaunch.RequestRelaunchAsync(cancellationToken);

    /// <inheritdoc />
    public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose) => _guards.AddCloseGuard(canClose);

    /// <inheritdoc />
    public IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> canClose) => _guards.AddCloseGuard(canClose);

    /// <summary>
    /// Ending is read before Answer, which may change it, so the log shows the state the question
    /// came in with.
    /// </summary>
    internal TerminationReply ShouldTerminate()
    {
        var ending = Ending;
        var reply = Answer();
        LogTerminationAsked(_logger, reply, ending);
        return reply;
    }

    private TerminationReply Answer()
    {
        if (Ending)
        {
            // While the writes run, the platform is refused; once written, or before any write
            // began, it may end now.
            return Volatile.Read(in _writing) == Writing ? TerminationReply.Cancel : TerminationReply.Now;
        }

        // Idle, the stores and the alert decide first. A second question meanwhile is refused,
        // the first one gets its answer later.
        if (Interlocked.CompareExchange(ref _terminationPending, 1, 0) != 0)
        {
            return TerminationReply.Cancel;
        }

        var request = _closing.Request();
        // Returning Later tells the platform an answer follows; the decision runs afterwards on
        // the main thread.
        _mainThread.Post(() => _ = DecideTerminationAsync(request));
        return TerminationReply.Later;
    }

    /// <summary>
    /// The close request of a window, routed by the host: decided on the main thread by the
    /// close guards of the window.
    /// </summary>
    internal void RequestCloseLater(RegisteredDesktopWindow window)
    {
        LogCloseAsked(_logger, window.Id.Number);

        var request = _closing.Request();
        // Posted so the window's guards decide on the main thread, never inside the platform
        // callback.
        _mainThread.Post(() => _ = DecideCloseAsync(request, window));
    }

    /// <summary>
    /// The ending after the last window closed. Nothing starts when the program is ending
    /// already.
    /// </summary>
    internal void EndAfterTheLastWindow()
    {
        if (!Ending)
        {
            End();
        }
    }

    private async Task DecideCloseAsync(DesktopClosingRequest request, RegisteredDesktopWindow window)
    {
        LogDecisionStarted(_logger, "windowShouldClose:");
        var allowed = false;
        await request.DecideAsync(async () =>
        {
            allowed = await window.RequestCloseAsync(CancellationToken.None);
            // The request counts as closing only when the window allowed it and the app is ending
            // too.
            return allowed && Ending;
        });
        LogGuardsDecided(_logger, allowed);
        BringToFrontUnless(allowed);
    }

    private async Task DecideTerminationAsync(DesktopClosingRequest request)
    {
        LogDecisionStarted(_logger, "terminate:");
        BringToFrontUnless(await request.DecideAsync(async () =>
        {
            var decided = false;
            try
            {
                decided = await _guards.AllowsCloseAsync(CancellationToken.None);
            }
            finally
            {
                LogGuardsDecided(_logger, decided);

                if (!decided)
                {
                    // A throwing or refusing guard must still clear the pending flag and answer
                    // false, or every later termination question would be refused.
                    AnswerTermination(false);
                }
            }

            // What gets refused is answered right away; an allowed ending writes and quits.
            if (decided)
            {
                await EndAsync();
            }
            return decided;
        }));
    }

    private void BringToFrontUnless(bool allowed)
    {
        if (!allowed)
        {
            _app.BringToFront();
        }
    }

    /// <summary>
    /// Gives the platform its answer, when a termination is pending; the answer itself runs
    /// on the main thread.
    /// </summary>
    private bool AnswerTermination(bool allowed)
    {
        // Only a pending question gets an answer; returns false so EndAsync knows to quit the app
        // itself.
        if (Interlocked.Exchange(ref _terminationPending, 0) == 0)
        {
            return false;
        }

        if (allowed)
        {
            Volatile.Write(ref _ending, 1);
        }
        if (allowed)
        {
            // An allowed answer ends the closing activity; a refusal only runs on the main thread
            // and leaves it held.
            _closing.End(() =>
            {
                LogTerminationReplied(_logger, allowed);
                _app.Reply(allowed);
            });
        }
        else
        {
            _closing.OnMainThread(() =>
            {
                LogTerminationReplied(_logger, allowed);
                _app.Reply(allowed);
            });
        }
        return true;
    }

    /// <summary>
    /// The End of the guards: the close decided, over the stores and the ending.
    /// </summary>
    private void End()
    {
        _ = EndAsync();
    }

    private async Task EndAsync()
    {
        // Once: the endings of the stores and the close of the last window both decide.
        if (Interlocked.Exchange(ref _ended, 1) == 1)
        {
            return;
        }

        // Both flags are set before any await, so a termination question arriving during the
        // writes is refused.
        Volatile.Write(ref _writing, Writing);
        Volatile.Write(ref _ending, 1);
        LogEnding(_logger, _mainThread.IsCurrent);

        // Held so the activity stays open across the writes until the answer or the Quit ends it.
        _closing.Request();

        // The writes run off the main thread.
        await WritePendingAsync();

        // Once the platform already asked, its answer ends the program; otherwise the app
        // quits itself.
        if (!AnswerTermination(true))
        {
            _closing.End(() =>
            {
                LogQuitting(_logger);
                _app.Quit();
            });
        }
    }

    /// <summary>
    /// Writes what the stores keep pending to their files, off the main thread.
    /// </summary>
    /// <remarks>
    /// The close is decided already, so a failing write is only logged.
    /// </remarks>
    private async Task WritePendingAsync()
    {
        Volatile.Write(ref _writing, Writing);
        try
        {
            var pending = _pendingWrites;
            if (pending is not null)
            {
                // Task.Run keeps the flush off the main thread, whose posted work must stay free
                // during shutdown.
                await Task.Run(async () => await pending.FlushAsync(CancellationToken.None).ConfigureAwait(false)).ConfigureAwait(false);
            }
        }
        catch (Exception cause)
        {
            // A failure is only logged; the close is already decided and the app ends anyway.
            LogPendingWritesFailed(_logger, cause);
        }
        finally
        {
            Volatile.Write(ref _writing, Written);
        }
    }

    private static ProcessStartInfo RelaunchCommand()
    {
        return DesktopRelaunchCommand.ForWindows(Environment.ProcessId, Environment.ProcessPath);
    }

    // Disposed right away: the handle on the started process is not needed.
    private static void Start(ProcessStartInfo command)
    {
        // Process.Start may return null; using a null handle is allowed and disposes nothing.
        using var relaunched = Process.Start(command);
    }

    // The stores write after the close is decided: a failure changes nothing but that the change
    // of the last seconds is not on disk.
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Closing: what the stores kept pending could not be written; the app ends anyway.")]
    private static partial void LogPendingWritesFailed(ILogger logger, Exception failure);

    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Closing: the system asked to close the window {Window}.")]
    private static partial void LogCloseAsked(ILogger logger, int window);

    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Closing: the system asked whether the app ends, answered {Reply} (ending: {Ending}).")]
    private static partial void LogTerminationAsked(ILogger logger, TerminationReply reply, bool ending);

    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Closing: the decision dispatched for {Ask} runs.")]
    private static partial void LogDecisionStarted(ILogger logger, string ask);

    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Closing: the guards decided, allowing: {Allowed}.")]
    private static partial void LogGuardsDecided(ILogger logger, bool allowed);

    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Closing: the app ends (on the main thread: {OnMainThread}).")]
    private static partial void LogEnding(ILogger logger, bool onMainThread);

    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Closing: the app of MAUI quits.")]
    private static partial void LogQuitting(ILogger logger);

    [LoggerMessage(
        Level = LogLevel.Debug,
        Message = "Closing: the system is answered, allowing: {Allowed}.")]
    private static partial void LogTerminationReplied(ILogger logger, bool allowed);
}
