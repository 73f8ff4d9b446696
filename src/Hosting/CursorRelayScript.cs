namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>
/// The script the hosting runs in every page it opens: it tells the platform which cursor the
/// pointer is about to show — the point of <c>Host.md</c> § Cursors, where the platform draws it.
/// </summary>
/// <remarks>
/// Injected at document start it runs once per document, before any of its own scripts. Pointer
/// movement is coalesced to one check per animation frame, presses and releases are checked at
/// once, and the platform hears only of changes, through the page host's one message handler.
/// </remarks>
internal static class CursorRelayScript
{
    /// <summary>
    /// The relay's source.
    /// </summary>
    public const string Source = """
    (() => {
        let last = null;
        let moved = null;
        let framing = false;
        const fields = "input, textarea, [contenteditable]:not([contenteditable=false])";
        const cursorOf = (target) => {
            const own = getComputedStyle(target).cursor || "auto";
            if (own !== "auto") {
                return own;
            }

            for (const pseudo of ["::before", "::after"]) {
                const drawn = getComputedStyle(target, pseudo);
                if (drawn.content !== "none" && drawn.cursor && drawn.cursor !== "auto") {
                    return drawn.cursor;
                }
            }

            return target.closest(fields) ? "text" : "default";
        };
        const tellOf = (target) => {
            const cursor = cursorOf(target);
            if (cursor !== last) {
                last = cursor;
                window.webkit?.messageHandlers?.jalronorCursor?.postMessage(cursor);
            }
        };
        const targetOf = (event) => event.target instanceof Element ? event.target : null;
        const frame = () => {
            framing = false;
            const target = moved;
            moved = null;
            if (target) {
                tellOf(target);
            }
        };
        const move = (event) => {
            moved = targetOf(event);
            if (moved && !framing) {
                framing = true;
                requestAnimationFrame(frame);
            }
        };
        const tell = (event) => {
            const target = targetOf(event);
            if (target) {
                tellOf(target);
            }
        };

        for (const type of ["pointerover", "pointermove"]) {
            document.addEventListener(type, move, { capture: true, passive: true });
        }
        for (const type of ["pointerdown", "pointerup"]) {
            document.addEventListener(type, tell, { capture: true, passive: true });
        }
    })();
    """;
}
