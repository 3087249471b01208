using System.Text;
using System.Text.RegularExpressions;
using Markdig;
using Markdig.Extensions.Yaml;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;

namespace DrareRen.MdViewer;

/// <summary>Result of rendering one markdown document.</summary>
public sealed record RenderedDocument(
    string Html,          // rendered HTML body of the document
    string? Title,        // first H1, if any
    int Words,            // word count excluding fenced code blocks
    string? FrontMatter); // raw YAML block text, if present

/// <summary>Markdig-based markdown renderer.</summary>
public static partial class MarkdownRenderer
{
    /// <summary>Single shared pipeline, built once and reused for every document.</summary>
    private static readonly MarkdownPipeline Pipeline =
        new MarkdownPipelineBuilder()
            .UseAdvancedExtensions()   // pipe tables, task lists, heading ids, footnotes, …
            .UseYamlFrontMatter()
            .UseEmojiAndSmiley()
            .Build();

    public static RenderedDocument Render(string markdown)
    {
        var doc = Markdown.Parse(markdown, Pipeline);

        // YAML front matter
        string? frontMatter = null;
        var yaml = doc.Descendants<YamlFrontMatterBlock>().FirstOrDefault();
        if (yaml is not null)
            frontMatter = string.Join("\n", yaml.Lines.Lines.Take(yaml.Lines.Count).Select(l => l.ToString()));

        // Title: first H1, else nothing (caller substitutes the file name)
        string? title = doc.Descendants<HeadingBlock>()
                           .Where(h => h.Level == 1 && h.Inline is not null)
                           .Select(h => InlineText(h))
                           .FirstOrDefault();

        // The already parsed document is rendered with the same pipeline, so extensions apply
        // without parsing twice.
        string bodyHtml = Markdown.ToHtml(doc, Pipeline);
        // Words are counted on the raw markdown without fenced code, so front matter, table cells
        // and task text all count.
        int words = WordRegex().Matches(StripMarkup(markdown)).Count;

        return new RenderedDocument(bodyHtml, title, words, frontMatter);
    }

    public static RenderedDocument RenderFile(string path)
        => Render(File.ReadAllText(path, Encoding.UTF8));

    private static string InlineText(HeadingBlock heading)
    {
        var sb = new StringBuilder();
        // Only literal text is collected: emphasis markers vanish ("Hello *World*" gives "Hello
        // World") and inline code is left out.
        foreach (var d in heading.Inline!.Descendants<LiteralInline>())
            sb.Append(d.Content.ToString());
        return sb.ToString().Trim();
    }

    private static string StripMarkup(string md) => CodeFenceRegex().Replace(md, " ");

    // Unicode-aware word chars: letters, digits, internal punctuation
    [GeneratedRegex(@"[\p{L}\p{N}][\p{L}\p{N}'’\-]*")]
    private static partial Regex WordRegex();

    /// <summary>
    /// The lazy match pairs each opening fence with the next fence; an unclosed fence stays and its
    /// contents are counted.
    /// </summary>
    [GeneratedRegex(@"```[\s\S]*?```")]
    private static partial Regex CodeFenceRegex();
}
