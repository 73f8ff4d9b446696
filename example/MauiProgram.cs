using Jalronor.Sdk.Desktop.Maui.DependencyInjection;
using Jalronor.Sdk.Desktop.Maui.Hosting;
using Microsoft.Maui.Hosting;

namespace Example;

/// <summary>
/// Composes the app: one window rendering <see cref="Root"/>, the embedded settings, the desktop lifetime and machine.
/// </summary>
public static class MauiProgram
{
    /// <summary>
    /// The app, composed once for the process.
    /// </summary>
    public static MauiApp CreateMauiApp() => DesktopComposition.Take(() =>
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseDesktopApp<Root>(new DesktopWindowOptions { Title = _ => "Example" })
            .ReadEmbeddedSettings(typeof(MauiProgram).Assembly)
            .UseDesktopLifetime();
        builder.Services.AddDesktopMauiMachine();
        return builder.BuildDesktopApp();
    });
}
