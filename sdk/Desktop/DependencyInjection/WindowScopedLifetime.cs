using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Windows;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>
/// The lifetime a window's scope sees: the app's quit and close, and guards that guard the scope's window.
/// </summary>
internal sealed class WindowScopedLifetime(IDesktopLifetime app, DesktopWindowScope scope) : IDesktopLifetime
{
    /// <inheritdoc />
    public void Quit() => app.Quit();

    /// <inheritdoc />
    public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) => app.RequestCloseAsync(cancellationToken);

    /// <inheritdoc />
    public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose)
    {
        ArgumentNullException.ThrowIfNull(canClose);
        return AddCloseGuard((_, cancellationToken) => canClose(cancellationToken));
    }

    /// <inheritdoc />
    public IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> canClose) =>
        scope.Window is { } window ? window.AddCloseGuard(canClose) : app.AddCloseGuard(canClose);
}
