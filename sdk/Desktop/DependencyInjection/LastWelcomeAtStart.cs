using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Welcome;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>
/// The welcome the last run kept in the app data folder, read and handed out once.
/// </summary>
internal sealed class LastWelcomeAtStart(IAppDataFolder appDataFolder) : ILastWelcomeAtStart
{
    /// <summary>
    /// The file in the app data folder that keeps the welcome.
    /// </summary>
    private const string FileName = "last-welcome.json";

    private int _taken;

    /// <inheritdoc />
    public LastWelcome? Take()
    {
        if (Interlocked.Exchange(ref _taken, 1) == 1)
        {
            return null;
        }

        var path = Path.Combine(appDataFolder.Path, FileName);
        return File.Exists(path) ? JsonSerializer.Deserialize<LastWelcome>(File.ReadAllText(path)) : null;
    }
}
