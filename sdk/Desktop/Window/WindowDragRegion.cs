using System.Drawing;

namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// The bar across a window's top that drags the window, in device-independent pixels, and the areas on it that stay
/// interactive (the page's own buttons and fields).
/// </summary>
/// <param name="BarHeight">The bar's height.</param>
/// <param name="Areas">The rectangles on the bar that stay interactive.</param>
public sealed record WindowDragRegion(double BarHeight, IReadOnlyList<RectangleF> Areas)
{
    /// <summary>
    /// No bar at all.
    /// </summary>
    public static WindowDragRegion Empty { get; } = new(0, []);
}
