namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// Keeps secrets by key.
/// </summary>
public interface ISecretStore
{
    /// <summary>
    /// The secret kept under <paramref name="key"/>; null when none is.
    /// </summary>
    Task<string?> ReadAsync(string key, CancellationToken cancellationToken);

    /// <summary>
    /// Keeps <paramref name="secret"/> under <paramref name="key"/>, over what was kept there.
    /// </summary>
    Task WriteAsync(string key, string secret, CancellationToken cancellationToken);

    /// <summary>
    /// Forgets what is kept under <paramref name="key"/>.
    /// </summary>
    Task DeleteAsync(string key, CancellationToken cancellationToken);
}
