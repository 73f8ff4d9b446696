namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// The system's dialogs for picking a file to open or a place to save one.
/// </summary>
public interface IFileDialogs
{
    /// <summary>
    /// The path of the file picked among <paramref name="kinds"/>; null when nothing was picked.
    /// </summary>
    Task<string?> OpenAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken);

    /// <summary>
    /// Asks where to save a file suggested as <paramref name="suggestedName"/>, lets <paramref name="write"/> fill
    /// it, and answers its path; null when the dialog was cancelled.
    /// </summary>
    Task<string?> SaveAsync(string suggestedName, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken);
}
