using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// Starts the registered startup work.
/// </summary>
public static partial class DesktopStartupWork
{
    /// <summary>
    /// Starts every registered <see cref="IDesktopStartupWork"/> at once and waits for none; a failure is logged.
    /// </summary>
    public static void Start(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);

        ILogger logger = services.GetService<ILoggerFactory>()?.CreateLogger(typeof(DesktopStartupWork)) ?? NullLogger.Instance;
        foreach (var work in services.GetServices<IDesktopStartupWork>())
        {
            _ = RunAsync(work, logger);
        }
    }

    private static async Task RunAsync(IDesktopStartupWork work, ILogger logger)
    {
        try
        {
            await work.RunAsync(CancellationToken.None);
        }
        catch (Exception failure)
        {
            LogFailed(logger, work.GetType().Name, failure);
        }
    }

    [LoggerMessage(Level = LogLevel.Error, Message = "Startup: the work {Work} failed.")]
    private static partial void LogFailed(ILogger logger, string work, Exception failure);
}
