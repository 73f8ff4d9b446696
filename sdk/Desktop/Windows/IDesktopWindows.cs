namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// The app's open windows.
/// </summary>
public interface IDesktopWindows
{
    /// <summary>
    /// Raised when a window opens or closes.
    /// </summary>
    event Action? Changed;

    /// <summary>
    /// Raised with a window's bounds once they settle after a move or a resize.
    /// </summary>
    event Action<DesktopWindowId, DesktopWindowBounds>? BoundsChanged;

    /// <summary>
    /// The open windows, in the order they opened.
    /// </summary>
    IReadOnlyList<DesktopWindowId> Open { get; }

    /// <summary>
    /// Opens another window showing <paramref name="route"/>.
    /// </summary>
    Task<DesktopWindowId> OpenAsync(string route, CancellationToken cancellationToken);

    /// <summary>
    /// Brings <paramref name="window"/> to the front; false when it is not open.
    /// </summary>
    bool Activate(DesktopWindowId window);

    /// <summary>
    /// Gives <paramref name="window"/> a title.
    /// </summary>
    void SetTitle(DesktopWindowId window, string title);

    /// <summary>
    /// Sizes <paramref name="window"/>.
    /// </summary>
    void Resize(DesktopWindowId window, double width, double height);
}
