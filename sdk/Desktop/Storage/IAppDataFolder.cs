namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// The folder the application keeps its own data in.
/// </summary>
public interface IAppDataFolder
{
    /// <summary>
    /// The folder's full path.
    /// </summary>
    string Path { get; }
}
