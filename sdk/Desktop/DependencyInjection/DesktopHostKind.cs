namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>
/// Which host runs the desktop app, registered as a service so the shared code can tell.
/// </summary>
/// <param name="Name">The host's name.</param>
public sealed record DesktopHostKind(string Name)
{
    /// <summary>
    /// A .NET MAUI application.
    /// </summary>
    public static DesktopHostKind Maui { get; } = new(nameof(Maui));
}
