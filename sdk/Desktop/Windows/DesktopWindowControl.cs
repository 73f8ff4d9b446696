namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// What the platform does to one window when the registry asks.
/// </summary>
public sealed class DesktopWindowControl
{
    /// <summary>Closes the window.</summary>
    public required Action Close { get; init; }

    /// <summary>Brings the window to the front.</summary>
    public required Action Activate { get; init; }

    /// <summary>Gives the window a title.</summary>
    public required Action<string> SetTitle { get; init; }

    /// <summary>Releases the window's root component before it closes.</summary>
    public required Action Release { get; init; }

    /// <summary>Sizes the window to a width and a height.</summary>
    public required Action<double, double> Resize { get; init; }
}
