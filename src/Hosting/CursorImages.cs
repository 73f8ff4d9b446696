using Jalronor.Sdk.Desktop.Lifetime;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// Reads a cursor's image bytes off the calling thread and makes the image on the main thread once they arrive, keeping each
/// image made by its key. A key is read only once, however often it is asked for while the read is under way.
/// </summary>
internal sealed class CursorImages
{
    private readonly Func<string, byte[]> _read;
    private readonly IDesktopMainThread _mainThread;
    private readonly Dictionary<string, nint> _made = new(StringComparer.Ordinal);
    private readonly HashSet<string> _reading = new(StringComparer.Ordinal);

    public CursorImages(Func<string, byte[]> read, IDesktopMainThread mainThread)
    {
        _read = read;
        _mainThread = mainThread;
    }

    /// <summary>
    /// The image already made for <paramref name="key"/>; else null, with <paramref name="file"/> read once in the background
    /// and the image made from it handed to <paramref name="made"/> on the main thread.
    /// </summary>
    public nint? Find(string key, string file, Func<byte[], nint> make, Action<nint> made)
    {
        if (_made.TryGetValue(key, out var got)) return got;

        // Add fails while a read for this key is under way, so asking again before it ends starts
        // no second read.
        if (_reading.Add(key))
        {
            _ = ReadAsync(key, file, make, made);
        }

        return null;
    }

    private async Task ReadAsync(string key, string file, Func<byte[], nint> make, Action<nint> made)
    {
        byte[]? image;
        // A read that throws counts as no image rather than escaping the fire-and-forget task.
        try { image = await Task.Run(() => _read(file)).ConfigureAwait(false); } catch (Exception) { image = null; }

        _mainThread.Post(() =>
        {
            _reading.Remove(key);
            // A failed read is kept as a zero handle, so later asks return zero and the file is
            // never read again.
            var handle = image is null ? nint.Zero : make(image);
            _made[key] = handle;
            made(handle);
        });
    }
}
