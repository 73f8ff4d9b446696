/*
 * A Blazor component that renders a given root component type inside one desktop window and ties
 * that window to the rest of the hosting. When it initializes, it attaches the seat's registered
 * window and chrome to a DesktopWindowScope if one is registered, and it stores itself on the
 * seat. It then reports the current route to DesktopWindowSizes on every navigation. ReleaseAsync
 * stops rendering the root, and Dispose unsubscribes from navigation.
 */
using Jalronor.Sdk.Desktop.Maui.Hosting;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

internal sealed class DesktopWindowRoot : ComponentBase, IDisposable
{
    [Parameter]
    [EditorRequired]
    public Type Root
    {
        get;
        set;
    } = null!;

    [Parameter]
    [EditorRequired]
    public DesktopWindowSeat Seat
    {
        get;
        set;
    } = null!;

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    private bool _released;

    protected override void OnInitialized()
    {
        if (Seat.Window is { } registered)
        {
            var scope = Services.GetService<DesktopWindowScope>();

            scope?.Attach(registered, Seat.Chrome);
        }

        // Stored on the seat so code holding the seat can reach this component, for example to
        // call ReleaseAsync.
        Seat.Root = this;

        Navigation.LocationChanged += Moved;

        // Reports the starting address, since LocationChanged fires only for later navigations.
        Tell(Navigation.Uri);
    }

    public void Dispose()
    {
        Navigation.LocationChanged -= Moved;
    }

    private void Moved(object? sender, LocationChangedEventArgs e)
    {
        Tell(e.Location);
    }

    private void Tell(string address)
    {
        if (Seat.Window is { } registered
            && Services.GetService<DesktopWindowSizes>() is { } sizes)
        {
            // The route is the base-relative path with a leading slash, so an address at the base
            // itself reports "/".
            sizes.Shows(registered.Id, "/" + Navigation.ToBaseRelativePath(address));
        }
    }

    public Task ReleaseAsync()
    {
        // Runs on the renderer's dispatcher, where StateHasChanged must be called; the next render
        // emits nothing, which removes the root component's tree.
        return InvokeAsync(() =>
        {
            _released = true;

            StateHasChanged();
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_released)
        {
            return;
        }

        builder.OpenComponent(0, Root);
        builder.CloseComponent();
    }
}
