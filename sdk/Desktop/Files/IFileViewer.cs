namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Shows files through the system: in their folder, or opened with their own handler.
/// </summary>
public interface IFileViewer
{
    /// <summary>
    /// The file manager the files are revealed in.
    /// </summary>
    FileManager Manager { get; }

    /// <summary>
    /// Shows the file at <paramref name="path"/> selected in its folder.
    /// </summary>
    Task RevealAsync(string path, CancellationToken cancellationToken);

    /// <summary>
    /// Opens the file at <paramref name="path"/> with the system's handler for its kind.
    /// </summary>
    Task OpenAsync(string path, CancellationToken cancellationToken);
}
