/*
 * Gives the last-welcome script for at most one request: only a first call whose route is exactly
 * "/" can get it, and only when an ILastWelcomeAtStart service returns a welcome from Take.
 */
using Jalronor.Sdk.Desktop.Welcome;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

internal sealed class WelcomeKeptAtTheOpening
{
    private readonly Func<ILastWelcomeAtStart?> _atStart;
    private const string TheRoot = "/";
    private int _asked;

    public WelcomeKeptAtTheOpening(Func<ILastWelcomeAtStart?> atStart)
    {
        _atStart = atStart;
    }

    public static WelcomeKeptAtTheOpening Of(IServiceProvider services)
    {
        return new(() => services.GetService<ILastWelcomeAtStart>());
    }

    public string? ScriptFor(string route)
    {
        // Exchange runs first, so a first call for another route still uses up the single chance.
        if (Interlocked.Exchange(ref _asked, 1) == 1
            || !string.Equals(route, TheRoot, StringComparison.Ordinal))
        {
            return null;
        }

        return _atStart()?.Take() is { } welcome ? LastWelcomeScript.Of(welcome) : null;
    }
}
