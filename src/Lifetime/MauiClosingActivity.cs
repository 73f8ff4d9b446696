using System;
using System.Threading;
using Jalronor.Sdk.Desktop.Lifetime;

namespace Jalronor.Sdk.Desktop.Maui.Lifetime;

/// <summary>
/// The closing activity of the MAUI program: it is held from the request until the answer to
/// the close arrives, and its end hands nothing back.
/// </summary>
internal sealed class MauiClosingActivity : IDesktopClosingActivity
{
    /// <summary>
    /// The reason of the closing activity.
    /// </summary>
    internal const string Reason = "Closing";

    /// <inheritdoc />
    public IDisposable Begin() => new Held { End = EndNothing };

    /// <summary>
    /// Ending the activity has no effect; the single-run guard in Held still applies.
    /// </summary>
    private static void EndNothing()
    {
        // Nothing to hand back.
    }

    private sealed class Held : IDisposable
    {
        private int _ended;

        public required Action End { get; init; }

        public void Dispose()
        {
            // Only the first Dispose runs End; repeated or racing disposals do nothing.
            if (Interlocked.Exchange(ref _ended, 1) == 0)
            {
                End();
            }
        }
    }
}
