using Jalronor.Sdk.Desktop.Window;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// The window a service scope belongs to, once the window's root attaches it; a scope without one stays unattached.
/// </summary>
public sealed class DesktopWindowScope
{
    /// <summary>
    /// The window's own chrome; null until attached.
    /// </summary>
    public IDesktopWindow? Chrome { get; private set; }

    /// <summary>
    /// The registered window; null until attached.
    /// </summary>
    internal RegisteredDesktopWindow? Window { get; private set; }

    /// <summary>
    /// Makes this the scope of <paramref name="window"/>, drawn through <paramref name="chrome"/>.
    /// </summary>
    public void Attach(RegisteredDesktopWindow window, IDesktopWindow chrome)
    {
        ArgumentNullException.ThrowIfNull(window);
        ArgumentNullException.ThrowIfNull(chrome);
        Window = window;
        Chrome = chrome;
    }
}
