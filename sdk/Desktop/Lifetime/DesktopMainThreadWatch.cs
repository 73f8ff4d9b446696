using System.Diagnostics;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// Watches the main thread: once started, it posts a ping to the main thread every so often, warns when one stays
/// unanswered past the threshold, and tells how long the thread was stuck once it answers.
/// </summary>
public sealed partial class DesktopMainThreadWatch(
    IDesktopMainThread mainThread,
    IOptions<DesktopMainThreadWatchOptions> options,
    ILogger<DesktopMainThreadWatch> logger) : IHostedService
{
    private readonly Lock _gate = new();
    private CancellationTokenSource? _watching;

    /// <inheritdoc />
    public Task StartAsync(CancellationToken cancellationToken)
    {
        using (_gate.EnterScope())
        {
            if (_watching is null)
            {
                _watching = new CancellationTokenSource();
                _ = Task.Run(() => WatchAsync(_watching.Token), CancellationToken.None);
            }
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task StopAsync(CancellationToken cancellationToken)
    {
        using (_gate.EnterScope())
        {
            _watching?.Cancel();
        }

        return Task.CompletedTask;
    }

    private async Task WatchAsync(CancellationToken stopping)
    {
        try
        {
            var threshold = options.Value.Threshold;
            while (!stopping.IsCancellationRequested)
            {
                TaskCompletionSource answered = new(TaskCreationOptions.RunContinuationsAsynchronously);
                var posted = Stopwatch.GetTimestamp();
                try
                {
                    mainThread.Post(() => answered.TrySetResult());
                }
                catch (InvalidOperationException)
                {
                    // The app is still being made and has no main thread to post to yet: the next ping tries again.
                    await Task.Delay(threshold / 2, stopping);
                    continue;
                }

                if (await Task.WhenAny(answered.Task, Task.Delay(threshold, stopping)) != answered.Task)
                {
                    stopping.ThrowIfCancellationRequested();
                    LogStuck(logger, threshold.TotalMilliseconds);
                    await answered.Task.WaitAsync(stopping);
                    LogAnswered(logger, Stopwatch.GetElapsedTime(posted).TotalMilliseconds);
                }

                // A ping every half threshold, so a stuck thread is noticed within one and a half thresholds.
                await Task.Delay(threshold / 2, stopping);
            }
        }
        catch (OperationCanceledException) when (stopping.IsCancellationRequested)
        {
            // Stopped.
        }
    }

    [LoggerMessage(Level = LogLevel.Warning, Message = "Main thread: no answer for {Milliseconds} ms; it is stuck.")]
    private static partial void LogStuck(ILogger logger, double milliseconds);

    [LoggerMessage(Level = LogLevel.Information, Message = "Main thread: answered again after being stuck for {Milliseconds} ms.")]
    private static partial void LogAnswered(ILogger logger, double milliseconds);
}
