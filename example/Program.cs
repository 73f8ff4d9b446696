using WindowsHostStandIn;

namespace Example;

/// <summary>
/// The app's start on the Windows host stand-in: the first window opens, and when standard input ends it is closed as
/// by its close button, which ends the app through the desktop lifetime.
/// </summary>
public static class Program
{
    /// <summary>
    /// Runs the app until it quits.
    /// </summary>
    public static int Main()
    {
        var host = WindowsHost.Start(MauiProgram.CreateMauiApp);
        _ = Task.Run(() =>
        {
            _ = Console.In.ReadToEnd();
            host.Post(() => host.CloseAsUser(host.Application.Windows[0]));
        });
        host.Run();
        return 0;
    }
}
