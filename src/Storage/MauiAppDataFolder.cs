using System.IO;
using System.Threading;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Maui.Storage;

namespace Jalronor.Sdk.Desktop.Maui.Storage;

/// <summary>
/// The app data directory through MAUI.
/// </summary>
/// <remarks>
/// The directory is created on first use.
/// </remarks>
public sealed class MauiAppDataFolder : IAppDataFolder
{
    /// <summary>
    /// Created once and cached; with PublicationOnly a racing thread may run the locator too, and a
    /// thrown exception is not cached, so a failed create is retried on the next read.
    /// </summary>
    private readonly Lazy<string> _path;

    /// <summary>
    /// A folder of the installing.
    /// </summary>
    public MauiAppDataFolder()
        : this(OfTheApp)
    {
    }

    /// <summary>
    /// The locator seam replaces the MAUI lookup; CreateDirectory returns the existing directory
    /// unchanged when it already exists.
    /// </summary>
    internal MauiAppDataFolder(Func<string> locate) =>
        _path = new Lazy<string>(
            () => Directory.CreateDirectory(locate()).FullName,
            LazyThreadSafetyMode.PublicationOnly);

    /// <summary>
    /// The path of the folder.
    /// </summary>
    public string Path => _path.Value;

    private static string OfTheApp() => FileSystem.Current.AppDataDirectory;
}
