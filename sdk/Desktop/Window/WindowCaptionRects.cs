using System.Drawing;

namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// The caption (drag) rectangles a drag region gives a window, in physical pixels.
/// </summary>
public static class WindowCaptionRects
{
    /// <summary>
    /// The bar from 0 to <paramref name="widthInDips"/> and from 0 to the bar's height, less the region's interactive
    /// areas cut out as full-height gaps, scaled by <paramref name="scale"/> and rounded to whole pixels; none without
    /// a bar.
    /// </summary>
    public static IReadOnlyList<Rectangle> Of(WindowDragRegion region, double widthInDips, double scale)
    {
        ArgumentNullException.ThrowIfNull(region);
        if (region.BarHeight <= 0 || widthInDips <= 0)
        {
            return [];
        }

        var height = (int)Math.Round(region.BarHeight * scale);
        List<Rectangle> caption = [];
        double from = 0;
        foreach (var area in region.Areas.Where(area => area.Width > 0).OrderBy(area => area.Left))
        {
            Add(from, Math.Min(area.Left, widthInDips));
            from = Math.Max(from, area.Right);
        }

        Add(from, widthInDips);
        return caption;

        void Add(double left, double right)
        {
            // Both edges are rounded, so neighbouring rectangles meet without a gap or an overlap.
            var x = (int)Math.Round(left * scale);
            var width = (int)Math.Round(right * scale) - x;
            if (width > 0)
            {
                caption.Add(new Rectangle(x, 0, width, height));
            }
        }
    }
}
