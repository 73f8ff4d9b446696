// Stand-in for the Windows App SDK's WinUI 3 window (Microsoft.UI.Xaml), which this Linux machine cannot have: only
// the members the library calls. Nothing is drawn; the state is kept and its events are raised by the host stand-in.
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;

namespace Microsoft.UI.Xaml;

/// <summary>
/// A WinUI window: its <see cref="AppWindow"/>, its content's root and the queue of its thread.
/// </summary>
public class Window
{
    /// <summary>
    /// A window on the calling thread's queue.
    /// </summary>
    public Window() => DispatcherQueue = DispatcherQueue.GetForCurrentThread();

    /// <summary>The system window behind it.</summary>
    public AppWindow AppWindow { get; } = new();

    /// <summary>Whether the content is drawn into the title bar's area.</summary>
    public bool ExtendsContentIntoTitleBar { get; set; }

    /// <summary>The window's content.</summary>
    public UIElement? Content { get; set; } = new();

    /// <summary>The queue of the window's thread.</summary>
    public DispatcherQueue DispatcherQueue { get; }

    /// <summary>Raised when the window is activated.</summary>
    public event EventHandler? Activated;

    /// <summary>Shows and activates the window.</summary>
    public void Activate() => Activated?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// An element of a window's content.
/// </summary>
public class UIElement
{
    /// <summary>The root the element is drawn in.</summary>
    public XamlRoot? XamlRoot { get; } = new();
}

/// <summary>
/// The root content is drawn in: its scale, one physical pixel per device-independent pixel, which never changes here.
/// </summary>
public sealed class XamlRoot
{
    /// <summary>Physical pixels per device-independent pixel.</summary>
    public double RasterizationScale => 1;

    /// <summary>Raised when the scale or size changes; nothing changes them here.</summary>
    public event EventHandler? Changed { add { } remove { } }
}
