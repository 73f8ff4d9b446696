// Stand-in for WinUI's WebView2 control and its CoreWebView2 (WebView2 cannot run here): only the members the library
// calls, keeping what they are set to. The page itself is rendered by the BlazorWebView stand-in's handler.
using Microsoft.Web.WebView2.Core;

namespace Microsoft.UI.Xaml.Controls
{
    /// <summary>The WebView2 control.</summary>
    public sealed class WebView2
    {
        /// <summary>The colour shown before the page draws.</summary>
        public global::Windows.UI.Color DefaultBackgroundColor { get; set; } = new(255, 255, 255, 255);

        /// <summary>The browser core, once initialized.</summary>
        public CoreWebView2 CoreWebView2 { get; } = new();
    }
}

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>The browser core of a WebView2.</summary>
    public sealed class CoreWebView2
    {
        /// <summary>The core's settings.</summary>
        public CoreWebView2Settings Settings { get; } = new();

        /// <summary>The scripts each new document runs first, in the order they were added.</summary>
        public List<string> ScriptsOnDocumentCreated { get; } = [];

        /// <summary>Keeps <paramref name="javaScript"/> for each new document; answers its id.</summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            ScriptsOnDocumentCreated.Add(javaScript);
            return Task.FromResult($"script-{ScriptsOnDocumentCreated.Count}");
        }
    }

    /// <summary>The settings of a browser core.</summary>
    public sealed class CoreWebView2Settings
    {
        /// <summary>Whether the browser's own context menu shows.</summary>
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
    }
}
