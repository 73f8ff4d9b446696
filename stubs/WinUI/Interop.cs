// Stand-ins for the Windows App SDK's input, dispatching and colours, WinRT's geometry and window interop: only the
// members the library calls, keeping what they are given.
using Microsoft.Maui.Dispatching;
using Microsoft.UI.Windowing;
using Windows.Graphics;

namespace Microsoft.UI.Input
{
    /// <summary>The kinds of a window's non-client regions.</summary>
    public enum NonClientRegionKind
    {
        /// <summary>The caption, which drags the window.</summary>
        Caption,
    }

    /// <summary>A window's non-client regions: the rectangles that act as its caption.</summary>
    public sealed class InputNonClientPointerSource
    {
        private static readonly Dictionary<WindowId, InputNonClientPointerSource> s_ofWindows = [];

        private readonly Dictionary<NonClientRegionKind, RectInt32[]> _regions = [];

        /// <summary>The source of the window <paramref name="windowId"/>.</summary>
        public static InputNonClientPointerSource GetForWindowId(WindowId windowId)
        {
            lock (s_ofWindows)
            {
                return s_ofWindows.TryGetValue(windowId, out var source) ? source : s_ofWindows[windowId] = new();
            }
        }

        /// <summary>Sets the rectangles of a region kind.</summary>
        public void SetRegionRects(NonClientRegionKind region, RectInt32[] rects) => _regions[region] = [.. rects];

        /// <summary>The rectangles of a region kind.</summary>
        public RectInt32[] GetRegionRects(NonClientRegionKind region) => _regions.GetValueOrDefault(region, []);
    }
}

namespace Microsoft.UI.Dispatching
{
    /// <summary>The priorities of queued work.</summary>
    public enum DispatcherQueuePriority
    {
        /// <summary>Normal.</summary>
        Normal,
    }

    /// <summary>Work queued to a thread.</summary>
    public delegate void DispatcherQueueHandler();

    /// <summary>The queue of a thread, posting to the MAUI dispatcher of that thread.</summary>
    public sealed class DispatcherQueue
    {
        private readonly IDispatcher? _dispatcher;

        private DispatcherQueue(IDispatcher? dispatcher) => _dispatcher = dispatcher;

        /// <summary>The calling thread's queue.</summary>
        public static DispatcherQueue GetForCurrentThread() => new(Dispatcher.GetForCurrentThread());

        /// <summary>Queues <paramref name="callback"/>; false when the thread has no queue.</summary>
        public bool TryEnqueue(DispatcherQueuePriority priority, DispatcherQueueHandler callback) =>
            _dispatcher?.Dispatch(() => callback()) ?? false;
    }
}

namespace Microsoft.UI
{
    /// <summary>Named colours.</summary>
    public static class Colors
    {
        /// <summary>No colour at all.</summary>
        public static global::Windows.UI.Color Transparent { get; } = new(0, 255, 255, 255);
    }
}

namespace Windows.UI
{
    /// <summary>A colour.</summary>
    public readonly record struct Color(byte A, byte R, byte G, byte B);
}

namespace Windows.Graphics
{
    /// <summary>A rectangle in whole pixels.</summary>
    public readonly record struct RectInt32(int X, int Y, int Width, int Height);

    /// <summary>A size in whole pixels.</summary>
    public readonly record struct SizeInt32(int Width, int Height);

    /// <summary>A point in whole pixels.</summary>
    public readonly record struct PointInt32(int X, int Y);
}

namespace WinRT.Interop
{
    /// <summary>Ties a picker to its owner window.</summary>
    public static class InitializeWithWindow
    {
        /// <summary>Ties <paramref name="target"/> to the window <paramref name="hwnd"/>.</summary>
        public static void Initialize(object target, nint hwnd)
        {
            ArgumentNullException.ThrowIfNull(target);
            if (hwnd == 0)
            {
                throw new ArgumentException("A picker is tied to a window handle.", nameof(hwnd));
            }
        }
    }

    /// <summary>The handles of WinUI windows.</summary>
    public static class WindowNative
    {
        /// <summary>The handle of <paramref name="target"/>, a WinUI window.</summary>
        public static nint GetWindowHandle(object target) =>
            target is Microsoft.UI.Xaml.Window window
                ? (nint)window.AppWindow.Id.Value
                : throw new ArgumentException("Only a window has a handle.", nameof(target));
    }
}
