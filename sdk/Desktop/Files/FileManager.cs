namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// The file managers files are revealed in.
/// </summary>
public enum FileManager
{
    /// <summary>
    /// Windows' File Explorer.
    /// </summary>
    Windows,
}
