/*
 * Makes a MAUI window's native WinUI window draw its content over the title bar area, and tells
 * the system which parts of that area still act as the caption for dragging. Attach waits for the
 * native window to exist, then Hold configures it once and wires events so that region, size,
 * position, presenter and scale changes, and activation, recompute the caption rectangles. A
 * rectangle set equal to the last one sent is not sent again. The port also receives minimize and
 * maximize-toggle actions and is told whether the window is maximized or restored.
 */
using Jalronor.Sdk.Desktop.Window;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>Extends the Windows title bar into the client area and keeps the window's caption regions in sync
/// with the port's region.</summary>
internal static class WindowsTitleBar
{
    /// <summary>Wires the title bar to the host's window once its native window exists.</summary>
    public static void Attach(Microsoft.Maui.Controls.Window window, MauiDesktopWindow port)
    {
        // Declared before it is assigned so the lambda can refer to itself and unsubscribe.
        EventHandler? handlerChanged = null;
        handlerChanged = (_, _) =>
        {
            // The handler can change before a WinUI window exists, or to none; those notifications
            // are skipped and the handler stays subscribed.
            if (window.Handler?.PlatformView is not Microsoft.UI.Xaml.Window native)
            {
                return;
            }

            // Unsubscribing first means a later handler change never runs Hold again and doubles
            // the event wiring.
            window.HandlerChanged -= handlerChanged;
            Hold(native, port);
        };
        window.HandlerChanged += handlerChanged;
    }

    private static void Hold(Microsoft.UI.Xaml.Window native, MauiDesktopWindow port)
    {
        AppWindow appWindow = native.AppWindow;
        native.ExtendsContentIntoTitleBar = true;
        appWindow.TitleBar.ExtendsContentIntoTitleBar = true;
        if (appWindow.Presenter is OverlappedPresenter overlapped)
        {
            overlapped.IsResizable = true;
            overlapped.IsMaximizable = true;
            overlapped.IsMinimizable = true;
            overlapped.SetBorderAndTitleBar(hasBorder: true, hasTitleBar: false);
        }

        InputNonClientPointerSource caption = InputNonClientPointerSource.GetForWindowId(appWindow.Id);
        bool watchingTheScale = false;
        bool queued = false;
        // The rectangles last sent; null makes the next Apply send them whatever they are.
        global::Windows.Graphics.RectInt32[]? applied = null;

        // Recomputes the caption rectangles from the current scale factor and the port's region in DIPs.
        // The root's Changed is watched once, so a change of scale recomputes them too.
        void Apply()
        {
            double scale = native.Content?.XamlRoot is { } root
                ? root.RasterizationScale
                : 1.0;
            if (!watchingTheScale && native.Content?.XamlRoot is { } attached)
            {
                watchingTheScale = true;
                attached.Changed += (_, _) => Apply();
            }

            // The width goes in as DIPs: a 1920-pixel client at scale 1.5 gives 1280.
            global::Windows.Graphics.RectInt32[] rects = [.. WindowCaptionRects.Of(port.Region, appWindow.ClientSize.Width / scale, scale)
                .Select(rect => new global::Windows.Graphics.RectInt32(rect.X, rect.Y, rect.Width, rect.Height))];
            if (applied is not null && applied.AsSpan().SequenceEqual(rects))
            {
                return;
            }

            applied = rects;
            caption.SetRegionRects(NonClientRegionKind.Caption, rects);
        }

        void Changed()
        {
            if (queued)
            {
                return;
            }

            queued = true;
            // Several region changes before the queue runs produce one Apply; queued is cleared
            // before Apply, so a change during it queues another.
            _ = native.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
            {
                queued = false;
                Apply();
            });
        }

        // Publishes where the window stands: a maximised window reads as maximised, every other as restored.
        void RefreshState()
        {
            port.Become(appWindow.Presenter is OverlappedPresenter presenter && presenter.State == OverlappedPresenterState.Maximized
                ? DesktopWindowState.Maximized
                : DesktopWindowState.Restored);
            Apply();
        }

        port.RegionChanged += Changed;
        appWindow.Changed += (_, change) =>
        {
            if (change.DidSizeChange || change.DidPresenterChange || change.DidPositionChange)
            {
                RefreshState();
            }
        };

        native.Activated += (_, _) =>
        {
            // Cleared so that activation always sends the rectangles again, even when they are
            // unchanged.
            applied = null;
            Apply();
        };

        // The first action minimizes, the second toggles between maximized and restored; both do
        // nothing without an overlapped presenter.
        port.Control(
            () => (appWindow.Presenter as OverlappedPresenter)?.Minimize(),
            () =>
            {
                if (appWindow.Presenter is not OverlappedPresenter presenter)
                {
                    return;
                }

                if (presenter.State == OverlappedPresenterState.Maximized)
                {
                    presenter.Restore();
                }
                else
                {
                    presenter.Maximize();
                }
            });
        // Publishes the initial state and sends the first caption rectangles before any change
        // event arrives.
        RefreshState();
    }
}
