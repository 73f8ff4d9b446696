// Part of the Windows host stand-in: the main loop on the thread that starts the host, with MAUI's dispatcher and
// timers over it (set through DispatcherProvider.SetCurrent) and a synchronization context, as WinUI's main thread has.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace WindowsHostStandIn;

/// <summary>The main loop: work posted to it runs in turn on its thread.</summary>
internal sealed class HostLoop : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _posted = [];
    private readonly Thread _thread = Thread.CurrentThread;

    /// <summary>Whether the loop has been told to end.</summary>
    public bool Ended { get; private set; }

    /// <inheritdoc />
    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    /// <inheritdoc />
    public bool Dispatch(Action action)
    {
        _posted.Add(action);
        return true;
    }

    /// <inheritdoc />
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    /// <inheritdoc />
    public IDispatcherTimer CreateTimer() => new HostTimer(this);

    /// <inheritdoc />
    public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;

    /// <summary>Ends the loop once the work running now returns.</summary>
    public void End() => Ended = true;

    /// <summary>Runs the posted work until <paramref name="done"/> holds or the loop ends; false on a time-out.</summary>
    public bool RunUntil(Func<bool> done, TimeSpan timeout)
    {
        var before = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new LoopContext(this));
        try
        {
            var until = timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            while (!done() && !Ended)
            {
                if (DateTime.UtcNow > until)
                {
                    return false;
                }

                if (_posted.TryTake(out var action, TimeSpan.FromMilliseconds(10)))
                {
                    action();
                }
            }

            return true;
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(before);
        }
    }

    /// <summary>Continuations of awaits on the main thread come back to it.</summary>
    private sealed class LoopContext(HostLoop loop) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object? state) => loop.Dispatch(() => callback(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>A timer whose ticks run on the loop; a stopped timer's tick already on its way is dropped.</summary>
    private sealed class HostTimer(HostLoop loop) : IDispatcherTimer
    {
        private Timer? _timer;
        private int _started;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; }

        public bool IsRunning { get; private set; }

        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            IsRunning = true;
            var started = ++_started;
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            _timer = new Timer(_ => loop.Dispatch(() => Ticked(started)), null, Interval, period);
        }

        public void Stop()
        {
            IsRunning = false;
            _timer?.Dispose();
            _timer = null;
        }

        private void Ticked(int started)
        {
            if (!IsRunning || started != _started)
            {
                return;
            }

            if (!IsRepeating)
            {
                Stop();
            }

            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
