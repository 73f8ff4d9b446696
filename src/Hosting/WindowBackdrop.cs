using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// The window the shell's pages stand on.
/// <para>
/// Pages get the theme's surface, white for light and a dark colour for dark. An optional logo can be put behind
/// the content.
/// </para>
/// </summary>
/// <remarks>
/// The logo and the content share the one cell of a grid. The logo is added first, so it sits beneath the content.
/// </remarks>
internal static class WindowBackdrop
{
    private static readonly Color Light = Colors.White;
    /// <summary>
    /// Pages in the dark theme stand on this colour, every other theme on white.
    /// </summary>
    private static readonly Color Dark = Color.FromRgb(0x1E, 0x1F, 0x22);

    /// <summary>The logo's side, device independent.</summary>
    public const double LogoSide = 64;

    /// <summary>The folder under the package that holds the site's files.</summary>
    private const string SiteFolder = "wwwroot";

    /// <summary>The surface a theme's pages stand on.</summary>
    public static Color Surface(AppTheme theme) => theme == AppTheme.Dark ? Dark : Light;

    /// <summary>The logo as a file, resolved inside the site folder.</summary>
    /// <remarks>
    /// A name that resolves outside the site folder, or to no existing file, reads as no logo at all.
    /// </remarks>
    /// <param name="logo">The manifest's <c>Logo</c> name.</param>
    /// <param name="package">The folder the package is laid out at.</param>
    public static string? LogoFile(string logo, string package)
    {
        if (string.IsNullOrWhiteSpace(logo))
        {
            return null;
        }

        // A name with characters a path cannot hold throws while being combined or normalised, and
        // that reads as no logo, never as a failure of the window.
        try
        {
            // The logo name is split on '/' with blank segments dropped, so "img//logo.png" and "
            // img / logo.png " both resolve to the same file under the site folder.
            string full = Path.GetFullPath(
                Path.Combine([package, SiteFolder, .. logo.Split(['/'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)]));
            // The site folder is normalised the same way as the candidate, so the prefix test
            // below compares like with like.
            string site = Path.GetFullPath(Path.Combine(package, SiteFolder));
            // The trailing separator keeps a sibling such as "wwwroot2" from passing as inside
            // "wwwroot", and a ".." that climbs out fails the prefix test.
            return full.StartsWith(site + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(full) ? full : null;
        }
        catch (Exception exception) when (exception is ArgumentException or IOException or NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>Gives the page its surface, one colour for light and one for dark, following the window's theme.</summary>
    public static void Paint(Page page)
        => page.SetAppThemeColor(VisualElement.BackgroundColorProperty, Surface(AppTheme.Light), Surface(AppTheme.Dark));

    /// <summary>Puts the window's logo behind the content, in a grid they share.</summary>
    /// <remarks>No logo means no grid, the content is returned as it is.</remarks>
    public static View Under(View content, string? logoFile)
    {
        if (logoFile is null)
        {
            return content;
        }

        Microsoft.Maui.Controls.Image logo = new()
        {
            Source = ImageSource.FromFile(logoFile),
            Aspect = Aspect.AspectFit,
            WidthRequest = LogoSide,
            HeightRequest = LogoSide,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true
        };
        // Children are stacked in order, so the logo added first draws beneath the content;
        // InputTransparent lets clicks on it reach what lies behind.
        return new Grid { Children = { logo, content } };
    }
}
