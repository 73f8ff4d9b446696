// Part of the BlazorWebView stand-in: the handler the host connects. It gives the view a WebView2 stand-in, a DI scope
// of its own with the navigation at StartPath, raises BlazorWebViewInitialized, and renders the root components with
// their parameters through the served HtmlRenderer; disconnecting disposes the renderer and the scope.
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Handlers;
using Microsoft.UI.Xaml.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>Connects a <see cref="BlazorWebView"/> to a rendering of its components.</summary>
public sealed class BlazorWebViewHandler() : ViewHandler<BlazorWebView, WebView2>(ViewMapper, Commands)
{
    /// <summary>The view takes the focus it is asked to take.</summary>
    private static readonly CommandMapper<BlazorWebView, BlazorWebViewHandler> Commands = new(ViewCommandMapper)
    {
        [nameof(Microsoft.Maui.IView.Focus)] = (_, _, request) => ((Microsoft.Maui.FocusRequest)request!).TrySetResult(true),
    };

    private AsyncServiceScope? _scope;
    private HtmlRenderer? _renderer;

    /// <summary>The markup the root components first rendered, once the rendering is done.</summary>
    public Task<string> Rendered { get; private set; } = Task.FromResult("");

    /// <inheritdoc />
    protected override WebView2 CreatePlatformView() => new();

    /// <inheritdoc />
    protected override void ConnectHandler(WebView2 platformView)
    {
        base.ConnectHandler(platformView);
        var scope = Services!.GetRequiredService<IServiceScopeFactory>().CreateAsyncScope();
        _scope = scope;
        ((WebViewNavigationManager)scope.ServiceProvider.GetRequiredService<NavigationManager>()).Start(VirtualView.StartPath);
        var renderer = new HtmlRenderer(scope.ServiceProvider, scope.ServiceProvider.GetRequiredService<ILoggerFactory>());
        _renderer = renderer;
        VirtualView.OnInitialized(new BlazorWebViewInitializedEventArgs { WebView = platformView });
        Rendered = renderer.Dispatcher.InvokeAsync(async () =>
        {
            List<string> rendered = [];
            foreach (var root in VirtualView.RootComponents.Where(root => root.ComponentType is not null))
            {
                var component = await renderer.RenderComponentAsync(root.ComponentType!,
                    ParameterView.FromDictionary(root.Parameters ?? new Dictionary<string, object?>()));
                rendered.Add(component.ToHtmlString());
            }

            return string.Concat(rendered);
        });
    }

    /// <inheritdoc />
    protected override void DisconnectHandler(WebView2 platformView)
    {
        _renderer?.Dispose();
        _scope?.Dispose();
        base.DisconnectHandler(platformView);
    }
}
