using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Maui.Storage;

namespace Jalronor.Sdk.Desktop.Maui.Storage;

/// <summary>
/// The secret store through MAUIs secure storage.
/// </summary>
public sealed class MauiSecretStore : ISecretStore
{
    private readonly ISecureStorage _storage;

    /// <summary>
    /// The secret store around the given secure storage.
    /// </summary>
    public MauiSecretStore(ISecureStorage storage)
    {
        ArgumentNullException.ThrowIfNull(storage);
        _storage = storage;
    }

    /// <summary>
    /// Reads the secret stored under the key; null when nothing is stored for the key.
    /// </summary>
    public Task<string?> ReadAsync(string key, CancellationToken cancellationToken)
    {
        // Cancellation is only checked before the call; a read already handed to the storage is
        // not stopped.
        cancellationToken.ThrowIfCancellationRequested();
        return _storage.GetAsync(key);
    }

    /// <summary>
    /// Stores the secret under the key, over an existing one.
    /// </summary>
    public Task WriteAsync(string key, string secret, CancellationToken cancellationToken)
    {
        // Cancellation is only checked up front; the storage call itself takes no token, so a
        // started write runs to its end.
        cancellationToken.ThrowIfCancellationRequested();
        return _storage.SetAsync(key, secret);
    }

    /// <summary>
    /// Removes what is stored under the key. Finished even when nothing is stored with it.
    /// </summary>
    public Task DeleteAsync(string key, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The underlying storage removes synchronously, nothing to wait for.
        _storage.Remove(key);
        // Removal has happened by the time this completed task is returned, so callers never wait
        // on a removal still running.
        return Task.CompletedTask;
    }
}
