namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// The values the platform's termination reply carries (NSApplicationTerminateReply), under its
/// own names so that no caller needs AppKit.
/// </summary>
internal enum TerminationReply : ulong
{
    /// <summary>
    /// Refuses the close.
    /// </summary>
    Cancel = 0,

    /// <summary>
    /// Answers NSTerminateNow.
    /// </summary>
    Now = 1,

    /// <summary>
    /// Answers NSTerminateLater.
    /// </summary>
    Later = 2,
}
