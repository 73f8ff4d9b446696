using System.Diagnostics;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// A relaunch of this process through a command that starts it again once it has ended.
/// </summary>
public sealed class DesktopRelaunch : IDesktopRelaunch
{
    private readonly DesktopCloseGuards _guards;
    private readonly ProcessStartInfo? _command;
    private readonly Action<ProcessStartInfo> _start;
    private readonly Action _end;

    private DesktopRelaunch(DesktopCloseGuards guards, ProcessStartInfo? command, Action<ProcessStartInfo> start, Action end)
    {
        _guards = guards;
        _command = command;
        _start = start;
        _end = end;
    }

    /// <summary>
    /// The relaunch of this process: asked of <paramref name="guards"/> as a relaunch, then <paramref name="start"/>
    /// runs <paramref name="command"/> and <paramref name="end"/> ends the process; without a command, no relaunch.
    /// </summary>
    public static DesktopRelaunch OfProcess(DesktopCloseGuards guards, ProcessStartInfo? command, Action<ProcessStartInfo> start, Action end)
    {
        ArgumentNullException.ThrowIfNull(guards);
        ArgumentNullException.ThrowIfNull(start);
        ArgumentNullException.ThrowIfNull(end);
        return new DesktopRelaunch(guards, command, start, end);
    }

    /// <inheritdoc />
    public bool CanRelaunch => _command is not null;

    /// <inheritdoc />
    public Task<bool> RequestRelaunchAsync(CancellationToken cancellationToken)
    {
        if (_command is not { } command)
        {
            return Task.FromResult(false);
        }

        return _guards.RequestEndAsync(DesktopEnding.Relaunch, () =>
        {
            // The command waits for this process to exit, so it is started before the end.
            _start(command);
            _end();
            return Task.CompletedTask;
        }, cancellationToken);
    }
}
