using System.Collections.Concurrent;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Window;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Maui.Tests;

/// <summary>
/// The page the tests' windows render: it keeps what its window's scope hands it, and adds <see cref="Guard"/> to the
/// scope's lifetime when one is set.
/// </summary>
public sealed class TestRoot : ComponentBase, IDisposable
{
    /// <summary>Every page rendered, in order.</summary>
    public static ConcurrentQueue<TestRoot> Rendered { get; } = new();

    /// <summary>The guard the next pages add.</summary>
    public static Func<DesktopEnding, CancellationToken, Task<bool>>? Guard { get; set; }

    [Inject]
    public IDesktopWindow Window { get; set; } = null!;

    [Inject]
    public IDesktopLifetime Lifetime { get; set; } = null!;

    public bool Disposed { get; private set; }

    public static void Reset()
    {
        Rendered.Clear();
        Guard = null;
    }

    public void Dispose() => Disposed = true;

    protected override void OnInitialized()
    {
        if (Guard is { } guard)
        {
            _ = Lifetime.AddCloseGuard(guard);
        }

        Rendered.Enqueue(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, "page");
}
