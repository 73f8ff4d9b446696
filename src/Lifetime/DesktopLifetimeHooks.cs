using System;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Maui.Hosting;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// Where the UIKit windows get attached or told apart, without referencing the UIKit app
/// delegates. Only the bindings of the host touch those classes.
/// </summary>
internal static class DesktopLifetimeHooks
{
    /// <summary>
    /// The lifetime, once MAUIs service provider exists; before that, nothing asks it.
    /// </summary>
    public static MauiDesktopLifetime? Lifetime() =>
        Services()?.GetService<MauiDesktopLifetime>();

    /// <summary>
    /// The registered window, whose Maui window fulfils the condition.
    /// </summary>
    public static RegisteredDesktopWindow? Window(Func<Microsoft.Maui.Controls.Window, bool> matches) =>
        Services()?.GetService<MauiDesktopWindows>()?.Find(matches);

    /// <summary>
    /// Null until MAUI has built its platform application, so both lookups above answer null early
    /// rather than throwing.
    /// </summary>
    private static IServiceProvider? Services() =>
        IPlatformApplication.Current?.Services;

    /// <inheritdoc cref="MauiDesktopLifetime.RequestCloseLater(RegisteredDesktopWindow)" />
    public static void RequestCloseLater(MauiDesktopLifetime lifetime, RegisteredDesktopWindow window) =>
        lifetime.RequestCloseLater(window);
}
