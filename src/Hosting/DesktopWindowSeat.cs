/*
 * Holds one window's chrome, its registry entry once known and its root component once that
 * initializes, shared between hosting code and DesktopWindowRoot.
 */
using Jalronor.Sdk.Desktop.Windows;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

internal sealed class DesktopWindowSeat
{
    public required MauiDesktopWindow Chrome
    {
        get;
        init;
    }

    public RegisteredDesktopWindow? Window
    {
        get;
        set;
    }

    public DesktopWindowRoot? Root
    {
        get;
        set;
    }
}
