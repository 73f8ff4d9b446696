using Jalronor.Sdk.Desktop.Window;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// Decides whether the caption buttons have to be placed again, which they do whenever the bar's height or the
/// window's state has changed, or the port no longer stands where it was last placed.
/// </summary>
internal sealed class WindowButtonsPlacement
{
    private double? _barHeight;
    private DesktopWindowState? _state;

    /// <summary>
    /// Whether the next report is given, where <c>standWherePlaced</c> is the port standing where it was last placed,
    /// which is what makes yet another identical report free.
    /// </summary>
    /// <param name="barHeight">The bar's height in dips.</param>
    /// <param name="state">How the window stands, a minimised one having no rectangle to read.</param>
    /// <param name="standWherePlaced">Whether the port is standing where it was last placed.</param>
    public bool Needs(double barHeight, DesktopWindowState state, bool standWherePlaced)
    {
        // A minimised window is never reported, and recording its state makes the next restore
        // differ from the last report, so it is always reported again.
        if (state == DesktopWindowState.Minimized)
        {
            _state = state;
            return false;
        }

        // A report is skipped only when the port stands where it was placed and both height and
        // state match the last report; any one difference places the buttons again.
        if (standWherePlaced && _barHeight == barHeight && _state == state)
        {
            return false;
        }

        // Both values are kept only when a report is given, so a skipped report never moves the
        // baseline.
        _barHeight = barHeight;
        _state = state;
        return true;
    }
}
