namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// How a window stands.
/// </summary>
public enum DesktopWindowState
{
    /// <summary>
    /// Neither maximised nor minimised.
    /// </summary>
    Restored,

    /// <summary>
    /// Filling its display.
    /// </summary>
    Maximized,

    /// <summary>
    /// Out of sight.
    /// </summary>
    Minimized,
}
