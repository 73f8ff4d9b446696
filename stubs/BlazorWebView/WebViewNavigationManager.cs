// Part of the BlazorWebView stand-in: a web view's navigation, starting at the view's StartPath under the app's
// origin; NavigateTo moves there and raises LocationChanged.
using Microsoft.AspNetCore.Components;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>The navigation of one web view.</summary>
public sealed class WebViewNavigationManager : NavigationManager
{
    /// <summary>The origin the pages are served from.</summary>
    internal const string AppOrigin = "app://0.0.0.1/";

    /// <summary>Starts at <paramref name="startPath"/>.</summary>
    internal void Start(string startPath) => Initialize(AppOrigin, AppOrigin + startPath.TrimStart('/'));

    /// <inheritdoc />
    protected override void NavigateToCore(string uri, NavigationOptions options)
    {
        Uri = ToAbsoluteUri(uri).ToString();
        NotifyLocationChanged(isInterceptedLink: false);
    }
}
