namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// Where a window stands and how large it is, in device-independent pixels.
/// </summary>
public sealed record DesktopWindowBounds
{
    /// <summary>The left edge.</summary>
    public double X { get; init; }

    /// <summary>The top edge.</summary>
    public double Y { get; init; }

    /// <summary>The width.</summary>
    public double Width { get; init; }

    /// <summary>The height.</summary>
    public double Height { get; init; }

    /// <summary>
    /// These bounds made no larger than <paramref name="area"/>, then moved to lie inside it.
    /// </summary>
    public DesktopWindowBounds FitInto(DesktopWindowBounds area)
    {
        ArgumentNullException.ThrowIfNull(area);

        var width = Math.Min(Width, area.Width);
        var height = Math.Min(Height, area.Height);
        return new DesktopWindowBounds
        {
            X = Math.Clamp(X, area.X, area.X + area.Width - width),
            Y = Math.Clamp(Y, area.Y, area.Y + area.Height - height),
            Width = width,
            Height = height,
        };
    }
}
