namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// The component every desktop window's page is rooted at.
/// </summary>
internal sealed record DesktopRootComponent
{
    /// <summary>The component type each window's page renders.</summary>
    public required Type Type { get; init; }
}
