using System.Runtime.InteropServices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.UI.Xaml;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Jalronor.Sdk.Desktop.Maui.Files;

/// <summary>
/// The Windows save panel, owned by one of the process's open windows.
/// </summary>
/// <remarks>
/// A picker is owned the way a window's own dialog is, with the window's handle. The handle is the foreground
/// window's whenever that window is one of the app's and visible, otherwise the app's first window's.
/// </remarks>
internal static partial class WindowsSavePicker
{
    public static Task<string?> PickAsync(string suggestedName) =>
        MainThread.InvokeOnMainThreadAsync<string?>(async () =>
        {
            FileSavePicker picker = new()
            {
                SuggestedFileName = Path.GetFileNameWithoutExtension(suggestedName)
            };

            // The name's extension is the one type offered, or any type where the name has none.
            string extension = Path.GetExtension(suggestedName);
            // A name without an extension offers the "." choice labelled "*"; otherwise its own
            // extension is the only choice offered.
            picker.FileTypeChoices.Add(extension.Length == 0 ? "*" : extension, [extension.Length == 0 ? "." : extension]);
            // A desktop WinUI picker has no owner by default and must be tied to a window handle
            // before it is shown.
            InitializeWithWindow.Initialize(picker, WindowHandle());

            // Cancelling the panel returns a null file, which is passed on as a null path.
            return (await picker.PickSaveFileAsync())?.Path;
        });

    [LibraryImport("user32.dll")]
    private static partial nint GetForegroundWindow();

    // The window the picker's handle owns: the visible foreground one, else the first one.
    private static nint WindowHandle()
    {
        // Only windows whose platform view is a WinUI window are candidates; with no application,
        // the list is empty.
        List<Microsoft.UI.Xaml.Window> windows = [.. Microsoft.Maui.Controls.Application.Current?.Windows
            .Select(window => window.Handler?.PlatformView)
            .OfType<Microsoft.UI.Xaml.Window>() ?? []];
        // The foreground window is used only if it is visible and one of the app's; otherwise the
        // first window owns the picker, and with none at all this throws.
        Microsoft.UI.Xaml.Window owner = windows.FirstOrDefault(window => window.AppWindow.IsVisible && IsForeground(window))
            ?? windows.FirstOrDefault()
            ?? throw new InvalidOperationException("The app has no window to tie the picker to.");
        return WindowNative.GetWindowHandle(owner);
    }

    private static bool IsForeground(Microsoft.UI.Xaml.Window window) => WindowNative.GetWindowHandle(window) == GetForegroundWindow();
}
