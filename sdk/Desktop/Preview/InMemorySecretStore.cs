/*
 * Keeps secrets in a concurrent dictionary that lives only as long as the process, so each call
 * completes synchronously and returns an already finished task.
 */
using System.Collections.Concurrent;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Preview;

/// <summary>
/// A debug run's secrets, kept in memory only, so nothing outlives the process.
/// </summary>
public sealed class InMemorySecretStore : ISecretStore
{
    /// <summary>
    /// Ordinal comparison makes keys that differ only in case distinct secrets.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _secrets = new(StringComparer.Ordinal);

    /// <inheritdoc />
    public Task<string?> ReadAsync(string key, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A missing key gives null rather than throwing.
        return Task.FromResult(_secrets.TryGetValue(key, out var secret) ? secret : null);
    }

    /// <inheritdoc />
    public Task WriteAsync(string key, string secret, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Assigning through the indexer replaces any secret already kept under the key.
        _secrets[key] = secret;
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task DeleteAsync(string key, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Removing a key that is absent does nothing.
        _secrets.TryRemove(key, out _);
        return Task.CompletedTask;
    }
}
