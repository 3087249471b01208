/*
 * Tests MarkdownRenderer.Render and RenderFile. A sample document checks the HTML for a table, a
 * task checkbox and a slugged heading id, along with the title taken from the heading with
 * emphasis stripped, the raw front matter and a word count. A text with only a level-two heading
 * and a later --- checks that title and front matter come back null, and a temp file checks UTF-8
 * reading.
 */
using System.Text;

namespace DrareRen.MdViewer.Tests;

public class MarkdownRendererTests
{
    /// <summary>
    /// The raw literal strips the closing quotes' indentation from every line, so the --- fences
    /// and the # heading start at column zero.
    /// </summary>
    private const string Document = """
        ---
        title: Notes
        tags: [a, b]
        ---
        # Hello *World*

        | Name | Value |
        |------|-------|
        | one  | 1     |

        - [x] done

        ```csharp
        var hidden = secret;
        ```
        """;

    [Fact]
    public void Render_GivesHtmlTitleFrontMatterAndWords()
    {
        var doc = MarkdownRenderer.Render(Document);

        Assert.Contains("<table>", doc.Html);
        Assert.Contains("type=\"checkbox\"", doc.Html);
        Assert.Contains("<h1 id=\"hello-world\">", doc.Html);
        Assert.Equal("Hello World", doc.Title);
        Assert.Equal("title: Notes\ntags: [a, b]", doc.FrontMatter);
        Assert.Equal(13, doc.Words); // front matter, heading, table and task; not the code
    }

    [Fact]
    public void Render_WithoutHeadingOrFrontMatter_GivesNulls()
    {
        // The --- here comes after other text rather than opening the document, so FrontMatter is
        // expected to be null.
        var doc = MarkdownRenderer.Render("## Sub\n\n---\n\ntext");

        Assert.Null(doc.Title);
        Assert.Null(doc.FrontMatter);
    }

    [Fact]
    public void RenderFile_ReadsUtf8()
    {
        var path = Path.GetTempFileName();
        // UTF8Encoding(false) writes no byte-order mark, so the umlauts and ß must decode as UTF-8
        // without a BOM to signal it.
        File.WriteAllText(path, "# Grüße aus Köln", new UTF8Encoding(false));

        Assert.Equal("Grüße aus Köln", MarkdownRenderer.RenderFile(path).Title);
        File.Delete(path);
    }
}
