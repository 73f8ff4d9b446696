namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// One hold on the closing activity, let go of when its decision refuses or fails.
/// </summary>
public sealed class DesktopClosingRequest
{
    private readonly DesktopClosing _closing;
    private readonly int _ends;
    private int _letGo;

    internal DesktopClosingRequest(DesktopClosing closing, int ends)
    {
        _closing = closing;
        _ends = ends;
    }

    /// <summary>
    /// Answers what <paramref name="decide"/> answers; a refusal or a throw lets go of this hold, an allowance keeps it
    /// until the closing ends.
    /// </summary>
    public async Task<bool> DecideAsync(Func<Task<bool>> decide)
    {
        ArgumentNullException.ThrowIfNull(decide);

        var allowed = false;
        try
        {
            allowed = await decide();
            return allowed;
        }
        finally
        {
            if (!allowed && Interlocked.Exchange(ref _letGo, 1) == 0)
            {
                _closing.LetGo(_ends);
            }
        }
    }
}
