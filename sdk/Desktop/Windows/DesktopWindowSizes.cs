using System.Text.Json;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// The bounds each route's window was last left at, kept in the app data folder and recalled when a window opens on
/// that route again.
/// </summary>
public sealed class DesktopWindowSizes
{
    /// <summary>
    /// The file in the app data folder that keeps the bounds.
    /// </summary>
    private const string FileName = "window-sizes.json";

    private readonly IAppDataFolder _appDataFolder;
    private readonly DesktopMachineIo _machineIo;
    private readonly Lock _gate = new();
    private readonly Dictionary<DesktopWindowId, string> _shown = [];
    private Dictionary<string, DesktopWindowBounds>? _kept;

    /// <summary>
    /// Keeps the settled bounds of <paramref name="windows"/> under the route each shows.
    /// </summary>
    public DesktopWindowSizes(IDesktopWindows windows, IAppDataFolder appDataFolder, DesktopMachineIo machineIo)
    {
        ArgumentNullException.ThrowIfNull(windows);
        _appDataFolder = appDataFolder;
        _machineIo = machineIo;
        windows.BoundsChanged += Keep;
    }

    /// <summary>
    /// <paramref name="window"/> now shows <paramref name="route"/>.
    /// </summary>
    public void Shows(DesktopWindowId window, string route)
    {
        using (_gate.EnterScope())
        {
            _shown[window] = route;
        }
    }

    /// <summary>
    /// The bounds kept for <paramref name="route"/>; null when none were.
    /// </summary>
    public DesktopWindowBounds? Recall(string route)
    {
        using (_gate.EnterScope())
        {
            return Kept().GetValueOrDefault(route);
        }
    }

    private void Keep(DesktopWindowId window, DesktopWindowBounds bounds)
    {
        string text;
        using (_gate.EnterScope())
        {
            // A window that has not told its route yet has nothing to keep the bounds under.
            if (!_shown.TryGetValue(window, out var route))
            {
                return;
            }

            var kept = Kept();
            kept[route] = bounds;
            text = JsonSerializer.Serialize(kept);
        }

        _machineIo.Keep(PathOfTheFile(), text);
    }

    /// <summary>
    /// The kept bounds, read from the file the first time they are needed.
    /// </summary>
    private Dictionary<string, DesktopWindowBounds> Kept()
    {
        if (_kept is null)
        {
            var path = PathOfTheFile();
            _kept = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, DesktopWindowBounds>>(File.ReadAllText(path)) ?? []
                : [];
        }

        return _kept;
    }

    private string PathOfTheFile() => Path.Combine(_appDataFolder.Path, FileName);
}
