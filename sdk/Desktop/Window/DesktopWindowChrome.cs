namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// Who draws a window's frame.
/// </summary>
public enum DesktopWindowChrome
{
    /// <summary>
    /// The page draws its own bar; the system keeps the border.
    /// </summary>
    Owned,

    /// <summary>
    /// The system draws the whole frame.
    /// </summary>
    System,
}
