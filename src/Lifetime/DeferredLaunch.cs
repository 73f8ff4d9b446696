using System;
using System.Runtime.ExceptionServices;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// The remembering of the main start until the host does not launch, so the sequence of the
/// start runs once it belongs to the host, not at the first binding of the delegates.
/// </summary>
/// <remarks>
/// Once launched, further launches are no-ops. A failing part is kept and thrown again on every
/// later launch.
/// </remarks>
internal sealed class DeferredLaunch<TApplication, TOptions>
    where TApplication : class
    where TOptions : class
{
    private TApplication? _application;
    private TOptions? _options;
    private ExceptionDispatchInfo? _failure;

    /// <summary>
    /// Whether the remembered launch has run.
    /// </summary>
    public bool Launched { get; private set; }

    /// <summary>
    /// Remembers the application and options of the first start.
    /// </summary>
    public bool WillFinishLaunching(TApplication application, TOptions options)
    {
        // Only the first application and options are kept; later calls are accepted but change
        // nothing.
        if (_application is null)
        {
            _application = application;
            _options = options;
        }
        // Always true, so the host carries on with its own start while the real sequence waits for
        // Launch.
        return true;
    }

    /// <summary>
    /// The mark of the application of MAUI being ready, for it; nothing runs at that point.
    /// </summary>
    public bool FinishedLaunching() => true;

    /// <summary>
    /// Runs the remembered launch once and then rebuilds the menu; nothing runs while no
    /// application is remembered yet.
    /// </summary>
    public void Launch(Func<TApplication, TOptions, bool> willFinishLaunching, Func<TApplication, TOptions, bool> finishedLaunching, Action rebuildMenu)
    {
        // A failure of an earlier attempt is thrown again.
        _failure?.Throw();

        // Before any WillFinishLaunching this returns quietly, and after a success every later
        // call is a no-op.
        if (Launched || _application is not { } application)
        {
            return;
        }

        // Launched is set only after both delegates return, so a throwing start is never marked as
        // launched.
        try
        {
            willFinishLaunching(application, _options!);
            finishedLaunching(application, _options!);
        }
        catch (Exception cause)
        {
            // The failure is kept with its original stack, and the top of Launch throws it again
            // on every later call instead of retrying.
            _failure = ExceptionDispatchInfo.Capture(cause);
            throw;
        }
        Launched = true;
        // The menu is rebuilt only once the launch succeeded, so BuildMenu then includes the MAUI
        // menu.
        rebuildMenu();
    }

    /// <summary>
    /// Brings the menu up to date: the MAUI menu once launched, and the menu without the
    /// new-window item every time.
    /// </summary>
    public void BuildMenu(Action asMaui, Action withoutNewWindow)
    {
        if (Launched)
        {
            asMaui();
        }

        // The menu without the new-window item is built on every call, launched or not.
        withoutNewWindow();
    }
}
