namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Saves a file where a picker says.
/// </summary>
public static class PickedFileSaving
{
    /// <summary>
    /// Asks <paramref name="pick"/> for a path, creates or replaces the file there, lets <paramref name="write"/> fill
    /// it, and answers the path; a cancelled pick (null) writes nothing and answers null.
    /// </summary>
    public static async Task<string?> SaveAsync(
        Func<string, CancellationToken, Task<string?>> pick,
        string suggestedName,
        Func<Stream, CancellationToken, Task> write,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(pick);
        ArgumentNullException.ThrowIfNull(write);
        cancellationToken.ThrowIfCancellationRequested();

        if (await pick(suggestedName, cancellationToken).ConfigureAwait(false) is not { } path)
        {
            return null;
        }

        await using (var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            await write(file, cancellationToken).ConfigureAwait(false);
        }

        return path;
    }
}
