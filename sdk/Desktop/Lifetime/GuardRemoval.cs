namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// What removes a close guard: the first dispose removes it, any later one does nothing.
/// </summary>
internal sealed class GuardRemoval(Action remove) : IDisposable
{
    private int _removed;

    /// <inheritdoc />
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _removed, 1) == 0)
        {
            remove();
        }
    }
}
