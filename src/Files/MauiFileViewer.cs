using System.ComponentModel;
using System.Diagnostics;
using Jalronor.Sdk.Desktop.Files;

namespace Jalronor.Sdk.Desktop.Maui.Files;

/// <summary>
/// The desktop engine's file viewer over the operating system: reveal-in-folder selects the item in its folder,
/// otherwise the file is opened with the system's own default handler. Every request runs off the caller's
/// thread, so an explorer that is slow to launch, or a hang behind one, never stalls the host.
/// </summary>
public sealed class MauiFileViewer : IFileViewer
{
    private readonly Func<string, bool> _exists;
    private readonly Func<string, Task> _reveal;
    private readonly Func<string, Task> _open;

    /// <summary>Builds the live file viewing over the operating system.</summary>
    public MauiFileViewer()
        : this(File.Exists, RevealOnTheSystemAsync, OpenOnTheSystemAsync)
    {
    }

    // The presentation and existence seams, so the work is exercised without an explorer launching it for real.
    internal MauiFileViewer(Func<string, bool> exists, Func<string, Task> reveal, Func<string, Task> open)
    {
        _exists = exists;
        _reveal = reveal;
        _open = open;
    }

    /// <inheritdoc />
    public FileManager Manager => FileManager.Windows;

    /// <inheritdoc />
    public Task RevealAsync(string path, CancellationToken cancellationToken) =>
        OffTheCallerAsync(path, _reveal, cancellationToken);

    /// <inheritdoc />
    public Task OpenAsync(string path, CancellationToken cancellationToken) =>
        OffTheCallerAsync(path, _open, cancellationToken);

    // Resolves on the thread pool, so the caller's own continuation never runs as part of the system launch.
    private Task OffTheCallerAsync(string path, Func<string, Task> show, CancellationToken cancellationToken)
    {
        // A null or blank path throws on the caller's thread before any work is queued.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        cancellationToken.ThrowIfCancellationRequested();

        // The token only keeps the work from starting; once it has started, the launch is not
        // cancelled.
        return Task.Run(() =>
        {
            if (!_exists(path))
            {
                // Existence is checked on the pool thread right before the launch, so a file
                // removed since it was saved fails here with its path.
                throw new FileNotFoundException("The file is no longer where it was saved.", path);
            }

            return show(path);
        }, cancellationToken);
    }

    // explorer's own /select switch. Run off the caller by RevealAsync, so a slow launch holds nothing.
    private static Task RevealOnTheSystemAsync(string path)
    {
        // The path is quoted so one with spaces stays a single argument; the process handle is
        // released at once and the task completes without waiting for explorer.
        using var _ = Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\""));
        return Task.CompletedTask;
    }

    private static Task OpenOnTheSystemAsync(string path)
    {
        try
        {
            // UseShellExecute hands the file to the operating system's own handler for its type, the ShellExecute
            // contract, rather than running the file as an executable.
            using var _ = Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Win32Exception exception)
        {
            // The system could not open the file, for instance with no handler for its type.
            throw new InvalidOperationException(exception.Message, exception);
        }

        return Task.CompletedTask;
    }
}
