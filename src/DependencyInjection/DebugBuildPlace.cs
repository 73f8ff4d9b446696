namespace Jalronor.Sdk.Desktop.Maui.DependencyInjection;


using Microsoft.Maui.ApplicationModel;

using Jalronor.Sdk.Desktop.Maui.Lifetime;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Maui.Storage;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// Where this process finds its settings, its secrets and its manual while it is a build someone
/// has not installed: one folder per build, derived from the folder the build runs from.
/// <see cref="OfTheSystem"/> is the place the machine's own services are rooted unless a build
/// says otherwise.
/// </summary>
internal sealed class DebugBuildPlace
{
    /// <summary>
    /// The system's own place: the system's folder for this machine, this application's
    /// identifier, and the folder the build runs from. The process reads them; <see cref="FolderOfTheBuild"/>
    /// merely joins them, so the place is the same answer whenever it is asked.
    /// </summary>
    public static DebugBuildPlace OfTheSystem { get; } = new()
    {
        AppsFolder = SystemAppsFolder,
        ApplicationId = () => AppInfo.Current.PackageName,
        BuildFolder = SystemBuildFolder,
    };

    /// <summary>
    /// The system's folder for this machine, beneath which the build's folder is rooted.
    /// </summary>
    public required Func<string> AppsFolder { get; init; }

    /// <summary>
    /// This application's identifier.
    /// </summary>
    public required Func<string> ApplicationId { get; init; }

    /// <summary>
    /// The folder this process runs from: the folder holding the build.
    /// </summary>
    public required Func<string> BuildFolder { get; init; }

    /// <summary>
    /// The folder of the build this process runs from.
    /// </summary>
    public string FolderOfTheBuild() =>
        new DebugBuildAppDataFolder(this.AppsFolder(), this.ApplicationId(), this.BuildFolder()).Path;

    /// <summary>
    /// The system's folder for this machine.
    /// </summary>
    private static string SystemAppsFolder() =>
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    /// <summary>
    /// The folder this process runs from.
    /// </summary>
    private static string SystemBuildFolder() =>
        AppContext.BaseDirectory;
}
