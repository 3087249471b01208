/*
 * Looks up a Content-Type by the path's extension in a fixed table and falls back to
 * application/octet-stream for any extension the table lacks.
 */
namespace DrareRen.MdViewer;

/// <summary>Content-Type of the files that a document shows or links to through the doc host.</summary>
public static class MimeTypes
{
    /// <summary>
    /// Keys keep the leading dot, as Path.GetExtension returns it, and the ignore-case comparer
    /// lets ".PNG" and ".png" hit the same entry.
    /// </summary>
    private static readonly Dictionary<string, string> ByExtension = new(StringComparer.OrdinalIgnoreCase)
    {
        [".png"] = "image/png",
        [".jpg"] = "image/jpeg",
        [".jpeg"] = "image/jpeg",
        [".gif"] = "image/gif",
        [".svg"] = "image/svg+xml",
        [".webp"] = "image/webp",
        [".bmp"] = "image/bmp",
        [".ico"] = "image/x-icon",
        [".css"] = "text/css",
        [".js"] = "text/javascript",
        [".html"] = "text/html",
        [".htm"] = "text/html",
        [".json"] = "application/json",
        [".txt"] = "text/plain",
        [".md"] = "text/markdown",
        [".pdf"] = "application/pdf",
        [".woff"] = "font/woff",
        [".woff2"] = "font/woff2",
    };

    /// <summary>
    /// For example, "img/Logo.SVG" gives image/svg+xml, while "notes" or "data.xyz" match no key
    /// and get application/octet-stream.
    /// </summary>
    public static string For(string path) =>
        ByExtension.TryGetValue(Path.GetExtension(path), out var type) ? type : "application/octet-stream";
}
