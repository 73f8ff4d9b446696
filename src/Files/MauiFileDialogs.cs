using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Maui.Lifetime;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Jalronor.Sdk.Desktop.Maui.Files;

/// <summary>
/// The desktop engine's file dialogs built on <see cref="IFilePicker"/>, so the SDK hands out a dialog the
/// operating system hosts, with its native visuals and accessibility, shown on the main thread.
/// </summary>
/// <remarks>
/// Swaps its own for the desktop body, so it is built directly, and an engine without it is a registration
/// left out and fails at startup rather than reading as working.
/// </remarks>
public sealed class MauiFileDialogs : IFileDialogs
{
    private readonly IFilePicker _picker;
    private readonly IDesktopMainThread _mainThread;

    /// <summary>Builds the file dialogs over a maui body's picker.</summary>
    /// <param name="picker">The picker every native dialog is presented through.</param>
    public MauiFileDialogs(IFilePicker picker)
        : this(picker, new MauiMainThread())
    {
    }

    // The main thread seam, so the off-main-thread presentation is exercised without a host's UI.
    internal MauiFileDialogs(IFilePicker picker, IDesktopMainThread mainThread)
    {
        ArgumentNullException.ThrowIfNull(picker);
        ArgumentNullException.ThrowIfNull(mainThread);
        _picker = picker;
        _mainThread = mainThread;
    }

    /// <inheritdoc />
    public async Task<string?> OpenAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kinds);
        cancellationToken.ThrowIfCancellationRequested();

        // An empty list, or any kind that accepts everything, means no filter at all.
        bool any = kinds.Count == 0 || kinds.Any(kind => kind.IsAny);
        PickOptions options = new()
        {
            // Null lets the host accept any file at all, anything narrower rides on as its filter.
            FileTypes = any ? null : FilterOf(kinds)
        };

        FileResult? picked = await OnTheMainThreadAsync(() => _picker.PickAsync(options));
        // Cancellation is checked after the dialog closes, so a request cancelled while it was
        // open discards the pick.
        cancellationToken.ThrowIfCancellationRequested();

        // A selection outside the requested kinds is not an answer, regardless of the host's own filter.
        return picked is null || (!any && !kinds.Any(kind => kind.Covers(picked.FullPath)))
            ? null
            : picked.FullPath;
    }

    /// <inheritdoc />
    public Task<string?> SaveAsync(string suggestedName, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken) =>
        PickedFileSaving.SaveAsync((name, _) => PickPlaceAsync(name), suggestedName, write, cancellationToken);

    // A dialog is shown in the main thread, whichever thread the caller sits on.
    private Task<FileResult?> OnTheMainThreadAsync(Func<Task<FileResult?>> pick)
    {
        if (_mainThread.IsCurrent)
        {
            return pick();
        }

        // Continuations run asynchronously, so the caller's code never runs inline on the main
        // thread that completes the source.
        TaskCompletionSource<FileResult?> picked = new(TaskCreationOptions.RunContinuationsAsynchronously);
        _mainThread.Post(() => PickIntoAsync(pick, picked));
        return picked.Task;
    }

    // Observes into the completion source and the caller's own, so nothing faults unobserved.
    private static async Task PickIntoAsync(Func<Task<FileResult?>> pick, TaskCompletionSource<FileResult?> picked)
    {
        try
        {
            // Both a synchronous throw and a faulted task from pick land in the completion source,
            // so the posted work never faults unobserved.
            picked.SetResult(await pick());
        }
        catch (Exception exception)
        {
            picked.SetException(exception);
        }
    }

    // The Windows save picker chooses where the file goes.
    private static Task<string?> PickPlaceAsync(string suggestedName)
        => WindowsSavePicker.PickAsync(suggestedName);

    // "public.data" is the broadest UTI iOS and Mac Catalyst need to offer any kind, they do not match by extension.
    private static FilePickerFileType FilterOf(IReadOnlyList<FileKind> kinds)
    {
        // The kinds' extensions, in the order they were asked in, each extension once whichever kinds both name,
        // compared case-insensitively, since an extension is a case-insensitive name.
        string[] extensions = [.. kinds.SelectMany(kind => kind.Extensions).Distinct(StringComparer.OrdinalIgnoreCase)];
        return new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            [DevicePlatform.WinUI] = extensions,
            [DevicePlatform.MacCatalyst] = [.. extensions.Select(UniformTypeOf).Distinct(StringComparer.Ordinal)]
        });
    }

    private static string UniformTypeOf(string extension) => "public.data";
}
