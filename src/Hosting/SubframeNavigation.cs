namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// Allows only subframe navigations to blank documents, srcdoc documents or blob URLs created under
/// the app's own origin.
/// </summary>
internal static class SubframeNavigation
{
    private const string BlobScheme = "blob:";

    public static Uri AppOrigin
    {
        get;
    } = new("app://0.0.0.1/");

    public static bool Passes(bool targetsMainFrame, string address)
    {
        if (targetsMainFrame)
        {
            return false;
        }

        if (string.Equals(address, "about:blank", StringComparison.OrdinalIgnoreCase)
            || string.Equals(address, "about:srcdoc", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return address.StartsWith(BlobScheme, StringComparison.OrdinalIgnoreCase)
            && Uri.TryCreate(address[BlobScheme.Length..], UriKind.Absolute, out var inner)
            && Uri.Compare(inner, AppOrigin, UriComponents.SchemeAndServer,
                UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }
}
