/*
 * Ensures a MauiApp is composed once, either started early in the background by Begin or built on
 * the calling thread by Take. Whichever call comes first sets the shared task. Later calls reuse
 * it, so any later compose delegate is ignored.
 */
using Microsoft.Maui.Hosting;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

internal sealed class SingleComposition
{
    private readonly System.Threading.Lock _gate = new();
    private readonly Func<Func<MauiApp>, Task<MauiApp>> _start;
    private Task<MauiApp>? _composed;

    public SingleComposition()
        : this(compose => Task.Run(compose))
    {
    }

    internal SingleComposition(Func<Func<MauiApp>, Task<MauiApp>> start)
    {
        _start = start;
    }

    public void Begin(Func<MauiApp> compose)
    {
        using (_gate.EnterScope())
        {
            if (_composed is not null)
            {
                return;
            }

            _composed = _start(compose);

            // Reading Exception marks a fault as observed, so an early failure is not reported as
            // unobserved; Take still rethrows it.
            _ = _composed.ContinueWith(
                composed => composed.Exception,
                System.Threading.CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted
                    | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }
    }

    public MauiApp Take(Func<MauiApp> compose)
    {
        Task<MauiApp>? owned = null;
        Task<MauiApp> composed;

        using (_gate.EnterScope())
        {
            if (_composed is null)
            {
                owned = new Task<MauiApp>(compose);
                _composed = owned;
            }

            composed = _composed;
        }

        // Run outside the lock, so other callers wait on the task rather than on the lock.
        owned?.RunSynchronously(TaskScheduler.Default);

        return composed.GetAwaiter().GetResult();
    }
}
