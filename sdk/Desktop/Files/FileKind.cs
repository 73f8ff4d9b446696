namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// A kind of file a dialog offers, by its extensions (".png"), or any file at all.
/// </summary>
public sealed class FileKind
{
    /// <summary>
    /// Any file at all.
    /// </summary>
    public static FileKind Any { get; } = new();

    /// <summary>
    /// The kind of the files with one of <paramref name="extensions"/>, each with its leading dot.
    /// </summary>
    public FileKind(params string[] extensions)
    {
        ArgumentNullException.ThrowIfNull(extensions);
        Extensions = [.. extensions];
    }

    /// <summary>
    /// Whether this kind takes every file.
    /// </summary>
    public bool IsAny => ReferenceEquals(this, Any);

    /// <summary>
    /// The extensions of this kind, each with its leading dot.
    /// </summary>
    public IReadOnlyList<string> Extensions { get; }

    /// <summary>
    /// Whether the file at <paramref name="path"/> is of this kind: any kind covers every path, any other the paths
    /// whose extension it names, compared without case.
    /// </summary>
    public bool Covers(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        return IsAny || Extensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
    }
}
