using System.Security.Cryptography;
using System.Text;

namespace Jalronor.Sdk.Desktop.Preview;

/// <summary>
/// The data folder of a build nobody installed: one folder per build beneath the application's own, named stably from
/// the folder the build runs from, so two checkouts never share their settings and one build always finds its own.
/// </summary>
/// <param name="appsFolder">The system's folder for this machine's applications.</param>
/// <param name="applicationId">This application's identifier.</param>
/// <param name="buildFolder">The folder the build runs from.</param>
public sealed class DebugBuildAppDataFolder(string appsFolder, string applicationId, string buildFolder)
{
    /// <summary>
    /// The folder beneath the application's own that holds one folder per build.
    /// </summary>
    private const string BuildsFolder = "builds";

    /// <summary>
    /// The build's folder: the same answer for the same build folder, every time.
    /// </summary>
    public string Path => System.IO.Path.Combine(appsFolder, applicationId, BuildsFolder, NameOf(buildFolder));

    private static string NameOf(string folder)
    {
        // A trailing separator does not make another build.
        var whole = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(folder));
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(whole)))[..16];
    }
}
