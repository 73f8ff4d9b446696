// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui, which the registry does not serve: the BlazorWebView
// view, its root components and its registration. Its handler (BlazorWebViewHandler) renders the root components
// through the served HtmlRenderer instead of a browser.
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    /// <summary>A view showing Blazor components in a web view.</summary>
    public class BlazorWebView : View
    {
        /// <summary>The page the components are hosted in.</summary>
        public string? HostPage { get; set; }

        /// <summary>The route the view starts at.</summary>
        public string StartPath { get; set; } = "/";

        /// <summary>The components rendered in the page.</summary>
        public ObservableCollection<RootComponent> RootComponents { get; } = [];

        /// <summary>Raised once the platform's web view is initialized.</summary>
        public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;

        /// <summary>Raises <see cref="BlazorWebViewInitialized"/>.</summary>
        internal void OnInitialized(BlazorWebViewInitializedEventArgs initialized) => BlazorWebViewInitialized?.Invoke(this, initialized);
    }

    /// <summary>A component rendered at a selector of the host page.</summary>
    public class RootComponent
    {
        /// <summary>Where in the host page the component renders.</summary>
        public string? Selector { get; set; }

        /// <summary>The component's type.</summary>
        public Type? ComponentType { get; set; }

        /// <summary>The component's parameters.</summary>
        public IDictionary<string, object?>? Parameters { get; set; }
    }
}

namespace Microsoft.AspNetCore.Components.WebView
{
    /// <summary>The platform's web view, once initialized.</summary>
    public class BlazorWebViewInitializedEventArgs : EventArgs
    {
        /// <summary>The platform's web view.</summary>
        public required Microsoft.UI.Xaml.Controls.WebView2 WebView { get; init; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.WebView.Maui;
    using Microsoft.Extensions.DependencyInjection.Extensions;

    /// <summary>Registers the Blazor web view.</summary>
    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>Registers what each web view's scope renders with: its navigation.</summary>
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            services.TryAddScoped<NavigationManager, WebViewNavigationManager>();
            return services;
        }

        /// <summary>Turns on the browser's developer tools; the stand-in has none.</summary>
        public static IServiceCollection AddBlazorWebViewDeveloperTools(this IServiceCollection services) => services;
    }
}
