using System.Globalization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Localization.DependencyInjection;

/// <summary>
/// Applies the culture the application's configuration names.
/// </summary>
public static class CultureServiceProviderExtensions
{
    /// <summary>
    /// The configuration key naming the culture, e.g. "de-DE".
    /// </summary>
    private const string CultureKey = "Localization:Culture";

    /// <summary>
    /// Makes the culture named under <c>Localization:Culture</c> the default and UI culture of every thread; without
    /// one, the system's culture stays.
    /// </summary>
    public static ValueTask UseJalronorCultureAsync(this IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);

        var name = services.GetService<IConfiguration>()?[CultureKey];
        if (!string.IsNullOrWhiteSpace(name))
        {
            var culture = CultureInfo.GetCultureInfo(name);
            // The defaults reach every thread that has not set a culture of its own, the calling one included.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }

        return ValueTask.CompletedTask;
    }
}
