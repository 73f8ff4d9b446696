/*
 * Renders each window's page as one heading that greets the window's current address, taken
 * relative to the app's base address.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Example;

/// <summary>
/// The page every window renders.
/// </summary>
public sealed class Root : ComponentBase
{
    /// <summary>
    /// Blazor injects this before rendering, so the null! only quiets the nullable warning.
    /// </summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h1");
        builder.AddContent(1, $"Hello from {Navigation.ToBaseRelativePath(Navigation.Uri)}");
        builder.CloseElement();
    }
}
