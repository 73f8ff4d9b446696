using System.Diagnostics;
using System.Globalization;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// The commands that start a process again once it has exited.
/// </summary>
public static class DesktopRelaunchCommand
{
    /// <summary>
    /// A PowerShell command that waits for the process <paramref name="processId"/> to exit, then starts
    /// <paramref name="processPath"/> again; null without a path.
    /// </summary>
    public static ProcessStartInfo? ForWindows(int processId, string? processPath)
    {
        if (string.IsNullOrEmpty(processPath))
        {
            return null;
        }

        // PowerShell's single quotes take the path literally; a quote inside it is doubled.
        var path = processPath.Replace("'", "''", StringComparison.Ordinal);
        var script = string.Create(CultureInfo.InvariantCulture,
            $"Wait-Process -Id {processId} -ErrorAction SilentlyContinue; Start-Process -FilePath '{path}'");
        return new ProcessStartInfo("powershell.exe")
        {
            ArgumentList = { "-NoProfile", "-NonInteractive", "-WindowStyle", "Hidden", "-Command", script },
            UseShellExecute = false,
            CreateNoWindow = true,
        };
    }
}
