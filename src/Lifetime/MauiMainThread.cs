using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// The app's main thread. A call is posted to the application's dispatcher when there is one and it takes the call; otherwise
/// the call runs in place.
/// </summary>
internal sealed class MauiMainThread : IDesktopMainThread
{
    public bool IsCurrent => MainThread.IsMainThread;

    public void Post(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);

        var dispatcher = Application.Current?.Dispatcher;
        // Dispatch returns false when the dispatcher does not take the call; the call then runs at
        // once on the calling thread instead of being lost.
        if (dispatcher == null || !dispatcher.Dispatch(action))
        {
            action();
        }
    }
}
