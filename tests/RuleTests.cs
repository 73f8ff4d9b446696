/*
 * Checks rules in isolation, with no host: caption rectangles from a drag region, fitting bounds
 * into an area, matching file kinds, replacing a saved file, the closing activity and the relaunch
 * command. Each object is built directly, and InlineMainThread runs posted work at once, so every
 * result can be asserted as soon as the call returns.
 */
using System.Drawing;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Desktop.Windows;
using Xunit;

namespace Jalronor.Sdk.Desktop.Maui.Tests;

/// <summary>
/// The rules the jobs rest on.
/// </summary>
public sealed class RuleTests
{
    [Fact]
    public void ABarWithOneInteractiveAreaGivesTwoScaledCaptionRectanglesAndNoBarNone()
    {
        // Traced at scale 1.5: the bar's 32 becomes 48 high, the caption left of the area spans 0
        // to 100, becoming 0 to 150, and the one right of it spans 150 to 1000, becoming 225 to
        // 1500, 1275 wide.
        var region = new WindowDragRegion(32, [new RectangleF(100, 4, 50, 20)]);

        Assert.Equal([new Rectangle(0, 0, 150, 48), new Rectangle(225, 0, 1275, 48)], WindowCaptionRects.Of(region, 1000, 1.5));
        // An empty region gives no caption rectangles at all.
        Assert.Empty(WindowCaptionRects.Of(WindowDragRegion.Empty, 1000, 1.5));
    }

    [Fact]
    public void BoundsAreShrunkToTheAreaThenMovedIntoIt()
    {
        var area = new DesktopWindowBounds { X = 0, Y = 0, Width = 1920, Height = 1080 };

        // The 2500 by 1200 size is first cut to 1920 by 1080, and then X -50 and Y 10 are moved to
        // 0 so that the window lies inside the area.
        Assert.Equal(new DesktopWindowBounds { X = 0, Y = 0, Width = 1920, Height = 1080 },
            new DesktopWindowBounds { X = -50, Y = 10, Width = 2500, Height = 1200 }.FitInto(area));
        // The size already fits, but 1500 + 1024 passes 1920, so X moves to 1920 − 1024 = 896; Y
        // stays 40, because 40 + 640 ≤ 1080.
        Assert.Equal(new DesktopWindowBounds { X = 896, Y = 40, Width = 1024, Height = 640 },
            new DesktopWindowBounds { X = 1500, Y = 40, Width = 1024, Height = 640 }.FitInto(area));
    }

    [Fact]
    public void AKindCoversItsExtensionsWithoutCaseAndAnyCoversAll()
    {
        var pictures = new FileKind(".png", ".jpg");

        Assert.True(pictures.Covers("/home/a/Photo.JPG"));
        // Extensions are compared whole, so .jpeg is not covered by .jpg.
        Assert.False(pictures.Covers("/home/a/photo.jpeg"));
        Assert.False(pictures.IsAny);
        // Any covers even a path that has no extension.
        Assert.True(FileKind.Any.Covers("/home/a/notes"));
    }

    [Fact]
    public void ASavedFileReplacesWhatWasThere()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("saving").FullName, "a.txt");
        // The older text is longer than the new one, so reading back exactly "new" shows that the
        // file was replaced rather than written over from its start.
        File.WriteAllText(path, "an older and longer text");

        var saved = PickedFileSaving.SaveAsync((_, _) => Task.FromResult<string?>(path), "a.txt",
            (stream, token) => stream.WriteAsync("new"u8.ToArray(), token).AsTask(), default).GetAwaiter().GetResult();

        Assert.Equal("new", File.ReadAllText(saved!));
    }

    [Fact]
    public void TheClosingActivityIsHeldUntilEveryRequestIsRefusedOrTheEnd()
    {
        // Counts how many times Begin was called and how many of its results were disposed.
        var activity = new Activity();
        var closing = new DesktopClosing(activity, new InlineMainThread());

        var refused = closing.Request();
        var allowed = closing.Request();
        Assert.False(refused.DecideAsync(() => Task.FromResult(false)).GetAwaiter().GetResult());
        Assert.True(allowed.DecideAsync(() => Task.FromResult(true)).GetAwaiter().GetResult());
        // Two requests share one activity; it stays held after both decide, the refused one
        // because the other request was still pending, the allowed one until End.
        Assert.Equal((1, 0), (activity.Begun, activity.Ended));
        closing.End(() => { });
        Assert.Equal((1, 1), (activity.Begun, activity.Ended));
        // A lone request whose decision throws begins and ends its own activity, and the exception
        // still reaches the caller.
        Assert.ThrowsAsync<TimeoutException>(() => closing.Request().DecideAsync(() => throw new TimeoutException())).GetAwaiter().GetResult();
        Assert.Equal((2, 2), (activity.Begun, activity.Ended));
    }

    [Fact]
    public void ARelaunchCommandWaitsForTheProcessAndNeedsAPath()
    {
        // With no executable path there is nothing to start again, so no command is made.
        Assert.Null(DesktopRelaunchCommand.ForWindows(42, null));
        var command = DesktopRelaunchCommand.ForWindows(42, @"C:\Apps\Bob's App.exe")!;

        Assert.Equal("powershell.exe", command.FileName);
        // The whole script is the last argument: it waits for process 42, then starts the path in
        // single quotes, with the apostrophe in the path doubled.
        Assert.Equal("Wait-Process -Id 42 -ErrorAction SilentlyContinue; Start-Process -FilePath 'C:\\Apps\\Bob''s App.exe'", command.ArgumentList[^1]);
    }

    private sealed class Activity : IDesktopClosingActivity
    {
        public int Begun;
        public int Ended;

        public IDisposable Begin()
        {
            Begun++;
            return new Ends(this);
        }

        private sealed class Ends(Activity activity) : IDisposable
        {
            public void Dispose() => activity.Ended++;
        }
    }
}
