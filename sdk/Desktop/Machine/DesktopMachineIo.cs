using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Machine;

/// <summary>
/// The machine's file writes: stores hand it a file's whole new text, and it is written when pending writes are
/// flushed, the latest text of each file winning.
/// </summary>
public sealed class DesktopMachineIo : IDesktopPendingWrites
{
    private readonly Lock _gate = new();
    private readonly Dictionary<string, string> _pending = new(StringComparer.Ordinal);

    /// <summary>
    /// Keeps <paramref name="text"/> as the whole new text of the file at <paramref name="path"/>.
    /// </summary>
    public void Keep(string path, string text)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(text);

        using (_gate.EnterScope())
        {
            _pending[path] = text;
        }
    }

    /// <inheritdoc />
    public async Task FlushAsync(CancellationToken cancellationToken)
    {
        KeyValuePair<string, string>[] pending;
        using (_gate.EnterScope())
        {
            pending = [.. _pending];
            _pending.Clear();
        }

        foreach (var (path, text) in pending)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            await File.WriteAllTextAsync(path, text, cancellationToken).ConfigureAwait(false);
        }
    }
}
