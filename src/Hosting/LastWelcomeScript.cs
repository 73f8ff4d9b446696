/*
 * Builds a self-running browser script that shows a saved welcome page's HTML in the document. Of
 * fills the two markers in Source with JSON-encoded text: the HTML as one string and the root
 * classes as a list of strings. The script adds the classes to the root element, cleans the parsed
 * HTML and appends it to the body as an inert, hidden div. It then posts "put" to the
 * jalronorLastWelcome handler when the page has one. If the body does not exist yet, an observer
 * on the whole document retries after each change until it does.
 */
using Jalronor.Sdk.Desktop.Welcome;

using System.Text.Json;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

internal static class LastWelcomeScript
{
    /// <summary>
    /// Matches the handler name the script uses literally; changing one without the other stops the
    /// "put" message from arriving.
    /// </summary>
    public const string Handler = "jalronorLastWelcome";

    /// <summary>
    /// Source must hold this marker once, before ClassesMark, because Of searches for ClassesMark
    /// starting from this marker's position.
    /// </summary>
    private const string HtmlMark = "/*html*/";

    /// <summary>
    /// Replaced by comma-separated quoted class names; the script adds only those the root lacks
    /// and removes exactly those once the div leaves the body.
    /// </summary>
    private const string ClassesMark = "/*classes*/";

    /// <summary>
    /// Script, style, frame, object, embed, meta, base and link elements are removed. An attribute
    /// is dropped when its name starts with on, when it is id or name, when its value starts with
    /// javascript:, or when it holds a foreign address: protocol-relative, or with a scheme that
    /// neither starts with this page's origin nor is a data image. Characters at or below space are
    /// ignored and backslashes read as slashes, so "java script:" still matches. CSS escapes are
    /// decoded first, so \75 rl(//x) reads as url(//x). Bare quoted strings count as addresses only
    /// in style values.
    /// </summary>
    private const string Source = """
        (() => {
            const html = /*html*/;
            const classes = [/*classes*/];
            const run = "script, style, iframe, frame, object, embed, meta, base, link";
            const addresses = ["src", "href", "xlink:href", "poster", "data", "action", "formaction", "background"];
            const manyAddresses = ["srcset", "imagesrcset", "ping"];
            const home = (location.protocol + "//" + location.host + "/").toLowerCase();
            let dressed = false;
            let added = [];
            const dress = () => {
                const root = document.documentElement;
                if (!dressed && root) {
                    dressed = true;
                    added = classes.filter((each) => !root.classList.contains(each));
                    if (added.length > 0) {
                        root.classList.add(...added);
                    }
                }
            };
            const written = (value) => [...(value || "")].filter((each) => each > " ").join("").toLowerCase();
            const runs = (value) => written(value).startsWith("javascript:");
            const foreign = (value) => {
                const address = written(value).replace(/\\/g, "/");
                if (address.startsWith("//")) {
                    return true;
                }

                return /^[a-z][a-z0-9+.-]*:/.test(address)
                    && !address.startsWith(home)
                    && !address.startsWith("data:image/");
            };
            const plain = (value) => (value || "").replace(/\\([0-9a-f]{1,6})\s?|\\([\s\S])/gi, (whole, code, other) =>
                code ? String.fromCharCode(parseInt(code, 16) % 65536) : other);
            const reaches = (value, quoted) => {
                const named = /url\(\s*(?:"([^"]*)"|'([^']*)'|([^)]*))\s*\)|"([^"]*)"|'([^']*)'/gi;
                const styled = plain(value);
                for (let found = named.exec(styled); found; found = named.exec(styled)) {
                    const address = found[1] ?? found[2] ?? found[3] ?? (quoted ? found[4] ?? found[5] : undefined);
                    if (address !== undefined && foreign(address)) {
                        return true;
                    }
                }

                return false;
            };
            const unsafe = (name, value) =>
                name.startsWith("on") || name === "id" || name === "name" || runs(value)
                || (addresses.includes(name) && foreign(value))
                || (manyAddresses.includes(name) && (value || "").split(/[\s,]+/).some(foreign))
                || (name !== "style" && reaches(value, false));
            const put = () => {
                dress();
                const body = document.body;
                if (!body) {
                    return false;
                }

                const parsed = document.createElement("template");
                parsed.innerHTML = html;
                const content = parsed.content;
                for (const each of content.querySelectorAll(run)) {
                    each.remove();
                }

                for (const each of content.querySelectorAll("*")) {
                    for (const name of each.getAttributeNames()) {
                        if (unsafe(name.toLowerCase(), each.getAttribute(name))) {
                            each.removeAttribute(name);
                        }
                    }

                    const style = each.style;
                    if (!style) {
                        if (reaches(each.getAttribute("style"), true)) {
                            each.removeAttribute("style");
                        }

                        continue;
                    }

                    const properties = [];
                    for (let index = 0; index < style.length; index++) {
                        properties.push(style[index]);
                    }

                    for (const property of properties) {
                        if (reaches(style.getPropertyValue(property), true)) {
                            style.removeProperty(property);
                        }
                    }
                }

                const kept = document.createElement("div");
                kept.id = "desktop-last-welcome";
                kept.setAttribute("inert", "");
                kept.setAttribute("aria-hidden", "true");
                kept.appendChild(content);
                body.appendChild(kept);
                if (added.length > 0) {
                    const leaving = new MutationObserver(() => {
                        if (kept.parentNode !== body) {
                            leaving.disconnect();
                            document.documentElement?.classList.remove(...added);
                        }
                    });
                    leaving.observe(body, { childList: true });
                }

                window.webkit?.messageHandlers?.jalronorLastWelcome?.postMessage("put");

                return true;
            };
            if (put()) {
                return;
            }

            const watch = new MutationObserver(() => {
                if (put()) {
                    watch.disconnect();
                }
            });
            watch.observe(document, { childList: true, subtree: true });
        })();
        """;

    public static string Of(LastWelcome welcome)
    {
        ArgumentNullException.ThrowIfNull(welcome);

        // A null separator set splits on any whitespace and empty entries are dropped, so " a  b "
        // gives a and b, and an empty string gives no classes.
        var classes = from each in welcome.RootClasses.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
                      select AsJson(each);

        var mark = Source.IndexOf(HtmlMark, StringComparison.Ordinal);
        var after = Source.IndexOf(ClassesMark, mark, StringComparison.Ordinal);

        // The template is cut around each marker and the encoded values are spliced in; for
        // classes a and b, the classes marker becomes "a", "b".
        return string.Concat(Source[..mark], AsJson(welcome.Html), Source[(mark + HtmlMark.Length)..after], string.Join(", ", classes), Source[(after + ClassesMark.Length)..]);
    }

    private static string AsJson(string text)
    {
        // Encode escapes quotes, backslashes and control characters, so the quoted result is a
        // valid JavaScript string literal.
        return $"\"{JsonEncodedText.Encode(text)}\"";
    }
}
