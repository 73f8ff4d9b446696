/*
 * These tests start a hosted app with HostedApp, act on it through IDesktopWindows, IDesktopWindow
 * and the host's user actions, then pump it with RunUntil or RunFor until the host's windows show
 * the result. TestRoot's static Rendered queue and Guard let a test reach each page and decide
 * which pages add a close guard.
 */
using System.Drawing;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using WindowsHostStandIn;
using Xunit;

namespace Jalronor.Sdk.Desktop.Maui.Tests;

/// <summary>
/// The app's windows, their kept bounds, their chrome and their guarded close, on the host.
/// </summary>
public sealed class WindowsTests
{
    [Fact]
    public void AnotherWindowOpensCascadedAndTheRegistryReachesEachWindow()
    {
        using var app = HostedApp.Start();
        var windows = app.Get<IDesktopWindows>();
        var changes = 0;
        windows.Changed += () => changes++;

        var second = app.Await(windows.OpenAsync("/settings", default));

        Assert.Equal([new DesktopWindowId(1), second], windows.Open);
        Assert.Equal(1, changes);
        var (first, other) = (app.Windows[0], app.Windows[1]);
        // The second window opens offset from the first by 28 on both axes.
        Assert.Equal((first.X + 28, first.Y + 28), (other.X, other.Y));
        windows.SetTitle(second, "Settings");
        windows.Resize(second, 1100, 700);
        Assert.True(windows.Activate(new DesktopWindowId(1)));
        // Title and size reach the host window only while the app runs, so the test waits for
        // them.
        app.RunUntil(() => other.Title == "Settings" && other.Width == 1100);
        Assert.Equal("Tests", first.Title);
        app.Host.CloseAsUser(other);
        // After the user closes it, that id no longer activates.
        Assert.False(windows.Activate(second));
    }

    [Fact]
    public void BoundsKeptForARouteAreRecalledFlooredAndFittedWhenTheAppStartsAgain()
    {
        string folder;
        using (var app = HostedApp.Start())
        {
            folder = app.Folder;
            DesktopWindowBounds? settled = null;
            app.Get<IDesktopWindows>().BoundsChanged += (_, bounds) => settled = bounds;
            app.RunUntil(() => settled is not null);
            // The user drops the window at 1500,900 with a 500 by 300 size, and the test waits
            // until BoundsChanged reports that width.
            WindowsHost.PlaceAsUser(app.Windows[0], 1500, 900, 500, 300);
            app.RunUntil(() => settled!.Width == 500);
            app.Get<IDesktopLifetime>().Quit();
            app.RunUntil(() => app.Host.Quitted);
        }

        // Reusing the folder makes the second start read the bounds kept by the first.
        using var again = HostedApp.Start(folder: folder);
        var recalled = again.Windows[0];
        // The kept 500 by 300 returns as 1024 by 640, and the position 1500,900 returns as
        // 896,440.
        Assert.Equal((896d, 440d, 1024d, 640d), (recalled.X, recalled.Y, recalled.Width, recalled.Height));
        again.Await(again.Get<IDesktopWindows>().OpenAsync("/settings", default));
        // A route with no kept bounds opens at 1280 by 800.
        Assert.Equal((1280d, 800d), (again.Windows[1].Width, again.Windows[1].Height));
    }

    [Fact]
    public void APageSetsItsDragRegionAndDrivesItsWindowsButtons()
    {
        using var app = HostedApp.Start();
        app.RunUntil(() => !TestRoot.Rendered.IsEmpty);
        var window = Assert.Single(TestRoot.Rendered).Window;
        var native = WindowsHost.Native(app.Windows[0]);
        List<DesktopWindowState> states = [];
        window.StateChanged += states.Add;

        window.SetDragRegion(new WindowDragRegion(32, [new RectangleF(100, 0, 50, 32)]));
        var caption = InputNonClientPointerSource.GetForWindowId(native.AppWindow.Id);
        app.RunUntil(() => caption.GetRegionRects(NonClientRegionKind.Caption).Length == 2);
        // The 32-high strip is split around the excluded 100 to 150 span: 0 to 100, then 150
        // onward for 1130, to 1280.
        Assert.Equal([new(0, 0, 100, 32), new(150, 0, 1130, 32)], caption.GetRegionRects(NonClientRegionKind.Caption));

        app.Await(window.ToggleMaximizedAsync(default));
        app.Await(window.ToggleMaximizedAsync(default));
        app.Await(window.MinimizeAsync(default));
        // Minimizing adds no entry to states.
        Assert.Equal([DesktopWindowState.Maximized, DesktopWindowState.Restored], states);
        Assert.Equal(OverlappedPresenterState.Minimized, ((OverlappedPresenter)native.AppWindow.Presenter).State);
        Assert.Same(ChromelessDesktopWindow.Instance, app.Get<IDesktopWindow>());
    }

    [Fact]
    public void AWindowClosesOnlyWhenItsGuardsAllowAndTheLastOneEndsTheApp()
    {
        using var app = HostedApp.Start();
        var windows = app.Get<IDesktopWindows>();
        var allow = false;
        // The guard reads allow each time it runs, so setting allow later changes its answer.
        TestRoot.Guard = (_, _) => Task.FromResult(allow);
        app.Await(windows.OpenAsync("/guarded", default));
        // Guard is cleared only once the guarded page has rendered, so the free page adds none.
        app.RunUntil(() => TestRoot.Rendered.Count == 2);
        TestRoot.Guard = null;
        app.Await(windows.OpenAsync("/free", default));
        var (guarded, free) = (app.Windows[1], app.Windows[2]);

        app.Host.CloseAsUser(free);
        Assert.Equal(2, app.Windows.Count);
        app.Host.CloseAsUser(guarded);
        // The guard refuses, so the window is still open after this wait.
        app.RunFor(300);
        Assert.Contains(guarded, app.Windows);
        allow = true;
        app.Host.CloseAsUser(guarded);
        app.RunUntil(() => !app.Windows.Contains(guarded) && TestRoot.Rendered.ElementAt(1).Disposed);

        // Closing the last window quits the app.
        app.Host.CloseAsUser(app.Windows[0]);
        app.RunUntil(() => app.Host.Quitted);
    }
}
