// Stand-in for MAUI's Windows-only lifecycle events (Microsoft.Maui.LifecycleEvents, Windows build): AddWindows and
// OnWindowCreated, kept through MAUI's own ILifecycleBuilder; the host stand-in raises OnWindowCreated.
namespace Microsoft.Maui.LifecycleEvents;

/// <summary>The Windows lifecycle events.</summary>
public static class WindowsLifecycle
{
    /// <summary>A WinUI window was made for a MAUI window.</summary>
    public delegate void OnWindowCreated(Microsoft.UI.Xaml.Window window);
}

/// <summary>Registers Windows lifecycle events.</summary>
public interface IWindowsLifecycleBuilder : ILifecycleBuilder
{
}

/// <summary>The Windows lifecycle events on a lifecycle builder.</summary>
public static class WindowsLifecycleExtensions
{
    /// <summary>Registers the Windows lifecycle events <paramref name="configure"/> names.</summary>
    public static ILifecycleBuilder AddWindows(this ILifecycleBuilder builder, Action<IWindowsLifecycleBuilder> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);
        configure(new WindowsLifecycleBuilder(builder));
        return builder;
    }

    /// <summary>Runs <paramref name="created"/> for each WinUI window made.</summary>
    public static IWindowsLifecycleBuilder OnWindowCreated(this IWindowsLifecycleBuilder lifecycle, WindowsLifecycle.OnWindowCreated created)
    {
        lifecycle.AddEvent(nameof(WindowsLifecycle.OnWindowCreated), created);
        return lifecycle;
    }

    private sealed class WindowsLifecycleBuilder(ILifecycleBuilder builder) : IWindowsLifecycleBuilder
    {
        public void AddEvent<TDelegate>(string eventName, TDelegate action)
            where TDelegate : Delegate => builder.AddEvent(eventName, action);
    }
}
