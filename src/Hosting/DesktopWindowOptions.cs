using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Maui.Graphics;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// What the desktop app needs of its windows: the title, the size they open at, how small they may get, the logo shown behind
/// the page, and where kept bounds are recalled from.
/// </summary>
public sealed record DesktopWindowOptions
{
    /// <summary>The size a window opens at when none was kept: 1280 by 800.</summary>
    public static readonly Size DefaultOpening = new(1280, 800);

    /// <summary>The least a window may shrink to: 1024 by 640.</summary>
    public static readonly Size DefaultSmallest = new(1024, 640);

    /// <summary>The window's title, read when a window is made, not when the builder runs.</summary>
    public required Func<IServiceProvider, string> Title { get; init; }

    /// <summary>The size a window opens at when no bounds were kept.</summary>
    public Size Opening { get; init; } = DefaultOpening;

    /// <summary>The least a window may shrink to once shown.</summary>
    public Size Smallest { get; init; } = DefaultSmallest;

    /// <summary>The logo file shown behind the page.</summary>
    public string Logo { get; init; } = null!;

    /// <summary>
    /// Recalls the bounds a window was last left at, by its id; <see langword="null"/> when none were kept.
    /// </summary>
    public Func<DesktopWindowId, DesktopWindowBounds?>? RememberBounds { get; init; }
}
