/*
 * Moves every unkeyed IMauiInitializeService registration under a private key, so ordinary
 * resolution of that service no longer finds it. Run resolves and starts them later, at a moment
 * the caller chooses. Defer must run on the collection before the provider is built.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

internal static class LaunchInitialization
{
    private static readonly object KeptForTheLaunch = new();

    public static void Defer(IServiceCollection services)
    {
        for (var index = 0; index < services.Count; index++)
        {
            var registered = services[index];

            if (registered is not null
                && !registered.IsKeyedService
                && registered.ServiceType == typeof(IMauiInitializeService))
            {
                // Replaced in place, so registration order, and with it the order in which Run
                // calls the initializers, is kept.
                services[index] = Kept(registered);
            }
        }
    }

    public static void Run(IServiceProvider services)
    {
        foreach (var initializer in services.GetKeyedServices<IMauiInitializeService>(KeptForTheLaunch))
        {
            initializer.Initialize(services);
        }
    }

    private static ServiceDescriptor Kept(ServiceDescriptor composed)
    {
        // Each descriptor shape is copied under the key with its lifetime; a factory is wrapped so
        // it ignores the key argument.
        if (composed.ImplementationInstance is { } instance)
        {
            return new ServiceDescriptor(
                composed.ServiceType, KeptForTheLaunch, instance);
        }

        if (composed.ImplementationFactory is { } factory)
        {
            return new ServiceDescriptor(
                composed.ServiceType, KeptForTheLaunch,
                (provider, _) => factory(provider), composed.Lifetime);
        }

        return new ServiceDescriptor(
            composed.ServiceType, KeptForTheLaunch,
            composed.ImplementationType!, composed.Lifetime);
    }
}
