/*
 * Hosts a WebView2 page that displays Markdown and plain-text files, and handles the page's
 * requests on the .NET side. Startup creates the web view, maps the bundled web folder to one
 * virtual host, serves disk files under a second host, and navigates to the shell page. The page's
 * "ready" message sets _shellReady; after that, Post delivers messages and any file queued in
 * _pendingFile is opened. OpenFile renders a file, posts it as a "document" message, watches it
 * and records it as recent, while watcher events restart a debounce timer that reloads it. Page
 * actions arrive as JSON messages dispatched by OnWebMessage, and settings and window bounds
 * persist through the Settings object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace DrareRen.MdViewer;

public partial class MainWindow : Window
{
    /// <summary>
    /// Virtual host for the bundled web folder; the shell page and its assets load from here.
    /// </summary>
    private const string AppHost = "app.drareren.example";
    /// <summary>
    /// Virtual host whose requests are answered from the local file system by
    /// OnDocResourceRequested, so relative images and links in a document resolve next to the file.
    /// </summary>
    private const string DocHost = "doc.drareren.example";
    /// <summary>
    /// OnNavigationStarting lets through only navigations whose URL starts with this one.
    /// </summary>
    private const string ShellUrl = $"https://{AppHost}/index.html";

    /// <summary>
    /// Extensions HandleLink opens inside the viewer instead of handing to the shell, compared
    /// after lower-casing.
    /// </summary>
    private static readonly string[] MarkdownExtensions = [".md", ".markdown", ".mdown", ".mkd", ".mkdn", ".mdx", ".txt"];
    /// <summary>
    /// Anonymous message objects are serialized with camelCase names, the form the page reads.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private readonly Settings _settings = Settings.Load();
    private readonly string _webDir = Path.Combine(AppContext.BaseDirectory, "web");
    private readonly DispatcherTimer _reloadTimer;
    /// <summary>
    /// Path queued while the page is not ready yet; only the latest one is kept, and the "ready"
    /// message opens and clears it.
    /// </summary>
    private string? _pendingFile;
    /// <summary>
    /// Full path of the shown document, or null when none is open; reload, export, copy and
    /// Explorer actions do nothing while it is null.
    /// </summary>
    private string? _currentFile;
    private FileSystemWatcher? _watcher;
    /// <summary>
    /// Set by the page's "ready" message; until then Post drops everything and OpenFile only
    /// queues.
    /// </summary>
    private bool _shellReady;

    public MainWindow(string? file)
    {
        InitializeComponent();
        _pendingFile = file;

        // Debounces watcher bursts: each event restarts the 300 ms interval, so a save that fires
        // several events causes a single reload 300 ms after the last one.
        _reloadTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        _reloadTimer.Tick += (_, _) =>
        {
            // One-shot: stopping here keeps the tick from repeating until the watcher restarts it.
            _reloadTimer.Stop();
            // Passing silent: true makes OpenFile post the update toast, while preserveScroll
            // keeps the reader's position.
            if (_currentFile is not null)
                OpenFile(_currentFile, preserveScroll: true, silent: true);
        };

        // Runs before the window is shown so the restored size and position take effect on first
        // display.
        RestoreWindowBounds();
        // WebView2 needs the control to be loaded before its core can be created.
        Loaded += async (_, _) => await InitializeWebViewAsync();
        Closing += (_, _) => SaveWindowBounds();
    }

    // ---------------------------------------------------------------------
    // WebView2 initialization
    // ---------------------------------------------------------------------

    private async Task InitializeWebViewAsync()
    {
        try
        {
            // A per-user data folder under LocalApplicationData keeps the browser profile out of
            // the install folder.
            var userData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DrareRen", "MD Viewer", "WebView2");
            var environment = await CoreWebView2Environment.CreateAsync(null, userData);
            await Web.EnsureCoreWebView2Async(environment);
        }
        catch (WebView2RuntimeNotFoundException)
        {
            // Without the runtime the viewer cannot work, so it offers the download page and then
            // closes the window.
            if (MessageBox.Show("Für den DrareRen MD Viewer wird die Microsoft Edge WebView2 Runtime benötigt.\n\nMöchten Sie die Download-Seite jetzt öffnen?",
                    AppInfo.ProductName, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                OpenExternal("https://developer.microsoft.com/microsoft-edge/webview2/");
            }
            Close();
            return;
        }

        var core = Web.CoreWebView2;
        var settings = core.Settings;
        // Browser UI features the page does not use are switched off; zoom is held in the app's
        // own settings instead.
        settings.AreDevToolsEnabled = false;
        settings.AreBrowserAcceleratorKeysEnabled = false;
        settings.IsStatusBarEnabled = false;
        settings.IsZoomControlEnabled = false;
        settings.IsPasswordAutosaveEnabled = false;
        settings.IsGeneralAutofillEnabled = false;

        core.SetVirtualHostNameToFolderMapping(AppHost, _webDir, CoreWebView2HostResourceAccessKind.Allow);
        // Requests to the document host are intercepted in every resource context, so images,
        // stylesheets and fetches all reach OnDocResourceRequested.
        core.AddWebResourceRequestedFilter($"https://{DocHost}/*", CoreWebView2WebResourceContext.All);
        core.WebResourceRequested += OnDocResourceRequested;

        core.NavigationStarting += OnNavigationStarting;
        // Pages asking for a new window get the system's default handler instead of a second
        // WebView window.
        core.NewWindowRequested += (_, e) => { e.Handled = true; OpenExternal(e.Uri); };
        core.WebMessageReceived += OnWebMessage;
        // The splash stays up until the first navigation completes, so the user never sees an
        // empty web view.
        core.NavigationCompleted += (_, args) =>
        {
            Web.Visibility = Visibility.Visible;
            Splash.Visibility = Visibility.Collapsed;
        };

        core.Navigate(ShellUrl);
    }

    private void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // The shell page itself, including any query or fragment appended to it, is the only
        // navigation allowed to proceed.
        if (e.Uri.StartsWith(ShellUrl, StringComparison.OrdinalIgnoreCase))
            return;

        e.Cancel = true;
        if (e.Uri.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
        {
            // A file: URI, such as a file dropped onto the view, is cancelled and opened through
            // OpenFile if it exists; other URLs go to HandleLink.
            var path = new Uri(e.Uri).LocalPath;
            if (File.Exists(path)) OpenFile(path);
        }
        else
        {
            HandleLink(e.Uri);
        }
    }

    private void OnDocResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        var environment = Web.CoreWebView2.Environment;
        // A URL that maps to no path, or to a missing file, gets a 404 so the page shows a broken
        // resource instead of hanging.
        var path = DocUrlToPath(e.Request.Uri);
        if (path is null || !File.Exists(path))
        {
            e.Response = environment.CreateWebResourceResponse(null, 404, "Not Found", "");
            return;
        }
        try
        {
            // The file is read fully into memory, so the response does not hold the file open
            // while the editor is saving it.
            var stream = new MemoryStream(File.ReadAllBytes(path));
            // no-cache makes the browser fetch edited images again when the document reloads.
            e.Response = environment.CreateWebResourceResponse(stream, 200, "OK",
                "Content-Type: " + MimeTypes.For(path) + "\r\nCache-Control: no-cache");
        }
        catch (IOException)
        {
            e.Response = environment.CreateWebResourceResponse(null, 500, "Error", "");
        }
    }

    // ---------------------------------------------------------------------
    // JavaScript ⇄ .NET bridge
    // ---------------------------------------------------------------------

    private async void OnWebMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        JsonNode? message;
        // Messages that are not valid JSON are ignored.
        try { message = JsonNode.Parse(e.WebMessageAsJson); }
        catch (JsonException) { return; }

        switch (message?["type"]?.GetValue<string>())
        {
            case "ready":
                // The flag must be set before SendSettings, because Post drops messages while it
                // is false.
                _shellReady = true;
                SendSettings();
                if (_pendingFile is not null)
                {
                    // Clearing the queue before opening means a second "ready" does not open the
                    // file again.
                    var file = _pendingFile;
                    _pendingFile = null;
                    OpenFile(file);
                }
                break;

            case "open":
                ShowOpenDialog();
                break;

            case "openPath":
                OpenFile(message["path"]!.GetValue<string>());
                break;

            case "dropFiles":
                // Only the first dropped file, taken from the message's additional objects, is
                // opened.
                var dropped = e.AdditionalObjects?.OfType<CoreWebView2File>().Select(f => f.Path).FirstOrDefault();
                if (dropped is not null) OpenFile(dropped);
                break;

            case "link":
                HandleLink(message["href"]!.GetValue<string>());
                break;

            case "reload":
                // A manual reload keeps the scroll position but, unlike the timer reload, shows no
                // toast.
                if (_currentFile is not null) OpenFile(_currentFile, preserveScroll: true);
                break;

            case "close":
                CloseDocument();
                break;

            case "print":
                Web.CoreWebView2.ShowPrintUI(CoreWebView2PrintDialogKind.Browser);
                break;

            case "exportPdf":
                await ExportPdfAsync();
                break;

            case "exportHtml":
                // The article HTML comes from the page; a missing theme falls back to "light".
                ExportHtml(message["html"]!.GetValue<string>(), message["theme"]?.GetValue<string>() ?? "light");
                break;

            case "showInExplorer":
                // /select, makes Explorer open the containing folder with the file highlighted.
                if (_currentFile is not null)
                    System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{_currentFile}\"");
                break;

            case "copyPath":
                if (_currentFile is not null)
                {
                    Clipboard.SetText(_currentFile);
                    Toast("Dateipfad kopiert");
                }
                break;

            case "openExternal":
                OpenExternal(message["url"]!.GetValue<string>());
                break;

            case "removeRecent":
                // The page is sent fresh settings so its recent list matches the saved one.
                _settings.RecentFiles.Remove(message["path"]!.GetValue<string>());
                _settings.Save();
                SendSettings();
                break;

            case "clearRecent":
                _settings.RecentFiles.Clear();
                _settings.Save();
                SendSettings();
                break;

            case "settings":
                // Only fields present in the message change; for example
                // {"type":"settings","zoom":3} leaves the theme alone and stores zoom 2.5 after
                // clamping. Nothing is echoed back, since the page already holds these values.
                if (message["theme"] is { } theme) _settings.Theme = theme.GetValue<string>();
                if (message["zoom"] is { } zoom) _settings.Zoom = Math.Clamp(zoom.GetValue<double>(), 0.5, 2.5);
                if (message["tocVisible"] is { } toc) _settings.TocVisible = toc.GetValue<bool>();
                if (message["contentWidth"] is { } cw) _settings.ContentWidth = cw.GetValue<string>();
                _settings.Save();
                break;
        }
    }

    private void Post(object message)
    {
        // Messages sent before the page has signalled "ready" are dropped, not queued.
        if (!_shellReady) return;
        Web.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(message, JsonOptions));
    }

    private void Toast(string text, string kind = "info") => Post(new { type = "toast", text, kind });

    /// <summary>
    /// Besides the saved view settings, the page gets each recent path split into name and folder,
    /// plus whether it still exists, so missing entries can be shown as such.
    /// </summary>
    private void SendSettings() => Post(new
    {
        type = "settings",
        theme = _settings.Theme,
        zoom = _settings.Zoom,
        tocVisible = _settings.TocVisible,
        contentWidth = _settings.ContentWidth,
        recent = _settings.RecentFiles.Select(p => new
        {
            path = p,
            name = Path.GetFileName(p),
            folder = Path.GetDirectoryName(p),
            exists = File.Exists(p)
        }),
        about = new
        {
            name = AppInfo.ProductName,
            version = AppInfo.Version,
            copyright = AppInfo.Copyright,
            company = AppInfo.CompanyName,
            street = AppInfo.Street,
            city = AppInfo.City,
            country = AppInfo.Country,
            phone = AppInfo.Phone,
            email = AppInfo.Email,
            website = AppInfo.Website
        }
    });

    // ---------------------------------------------------------------------
    // File handling
    // ---------------------------------------------------------------------

    private void ShowOpenDialog()
    {
        // The dialog starts in the current document's folder; with no document, null leaves the
        // choice to the dialog.
        var dialog = new OpenFileDialog
        {
            Title = "Markdown-Datei öffnen",
            Filter = "Markdown-Dateien|*.md;*.markdown;*.mdown;*.mkd;*.mkdn;*.mdx|Textdateien|*.txt|Alle Dateien|*.*",
            InitialDirectory = _currentFile is not null ? Path.GetDirectoryName(_currentFile) : null
        };
        // ShowDialog returns bool?, so only an explicit true counts as a chosen file.
        if (dialog.ShowDialog(this) == true)
            OpenFile(dialog.FileName);
    }

    private void OpenFile(string path, bool preserveScroll = false, bool silent = false, string? anchor = null)
    {
        // Command-line or early requests are parked in _pendingFile and replayed once the page
        // reports "ready".
        if (!_shellReady)
        {
            _pendingFile = path;
            return;
        }

        try
        {
            // Normalizing first makes the case-insensitive comparison with _currentFile match the
            // same file given by different relative paths.
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
            {
                Post(new { type = "error", title = "Datei nicht gefunden", detail = path });
                return;
            }

            var rendered = ReadAndRender(path);
            var info = new FileInfo(path);
            // Reloading the same file skips re-watching and re-adding it to the recent list, so
            // reloads leave the list order unchanged.
            var changedFile = !string.Equals(path, _currentFile, StringComparison.OrdinalIgnoreCase);

            _currentFile = path;
            if (changedFile)
            {
                WatchFile(path);
                _settings.AddRecent(path);
                _settings.Save();
            }

            Title = $"{info.Name} – {AppInfo.ProductName}";

            // baseUrl maps the document's folder onto the document host so the page can resolve
            // relative links and images against it.
            Post(new
            {
                type = "document",
                html = rendered.Html,
                title = rendered.Title,
                fileName = info.Name,
                path,
                folder = info.DirectoryName,
                baseUrl = PathToDocUrl(info.DirectoryName!),
                words = rendered.Words,
                size = info.Length,
                modified = info.LastWriteTime.ToString("dd.MM.yyyy, HH:mm"),
                frontMatter = rendered.FrontMatter,
                plainText = info.Extension.Equals(".txt", StringComparison.OrdinalIgnoreCase),
                preserveScroll,
                anchor
            });

            if (silent) Toast("Dokument wurde aktualisiert");
            // The recent list changed only when a different file was opened.
            if (changedFile) SendSettings(); // update recent list
        }
        catch (Exception ex)
        {
            // Any failure while reading or rendering becomes an error message in the page instead
            // of an exception on the UI thread.
            Post(new { type = "error", title = "Datei konnte nicht geöffnet werden", detail = ex.Message });
        }
    }

    private static RenderedDocument ReadAndRender(string path)
    {
        // Retries IOException at most five times, 80 ms apart: attempts 0 to 4 are caught, and a
        // sixth failure at attempt 5 propagates to OpenFile, so the longest wait is about 400 ms.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var text = File.ReadAllText(path, Encoding.UTF8);
                // .txt files are HTML-encoded into a pre block, with no title or front matter, and
                // the word count is the number of non-whitespace runs; for example "a  b\nc"
                // counts 3.
                return Path.GetExtension(path).Equals(".txt", StringComparison.OrdinalIgnoreCase)
                    ? new RenderedDocument(
                        $"<pre class=\"plain-text\">{System.Net.WebUtility.HtmlEncode(text)}</pre>",
                        null,
                        System.Text.RegularExpressions.Regex.Matches(text, @"\S+").Count,
                        null)
                    : MarkdownRenderer.Render(text);
            }
            catch (IOException) when (attempt < 5)
            {
                // The writing editor may still hold the file for a moment.
                System.Threading.Thread.Sleep(80);
            }
        }
    }

    private void CloseDocument()
    {
        // Dropping the watcher stops change events from reloading a document that is no longer
        // shown.
        _watcher?.Dispose();
        _watcher = null;
        _currentFile = null;
        Title = AppInfo.ProductName;
        Post(new { type = "closed" });
        SendSettings();
    }

    /// <summary>
    /// Replaces any earlier watcher, so only one file is watched at a time.
    /// </summary>
    private void WatchFile(string path)
    {
        _watcher?.Dispose();
        // The watcher observes the containing folder filtered to this file name; including
        // FileName in the filter also catches editors that save by renaming a temporary file into
        // place.
        _watcher = new FileSystemWatcher(Path.GetDirectoryName(path)!, Path.GetFileName(path))
        {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
            EnableRaisingEvents = true
        };
        // Watcher events arrive on a worker thread, and the timer belongs to the UI dispatcher, so
        // restarting it is marshalled there.
        FileSystemEventHandler changed = (_, _) => Dispatcher.BeginInvoke(() =>
        {
            _reloadTimer.Stop();
            _reloadTimer.Start();
        });
        _watcher.Changed += changed;
        _watcher.Created += changed;
        // Renamed supplies RenamedEventArgs, so it is adapted to the shared handler.
        _watcher.Renamed += (_, e) => changed(this, e);
    }

    private void HandleLink(string href)
    {
        if (!Uri.TryCreate(href, UriKind.Absolute, out var uri)) return;

        // Links into the document host are resolved to local paths; other hosts are handled by
        // scheme below.
        if (uri.Host.Equals(DocHost, StringComparison.OrdinalIgnoreCase))
        {
            var path = DocUrlToPath(href);
            if (path is null) return;
            // The fragment is unescaped so it matches heading ids; "#Über%20uns" becomes "Über
            // uns".
            var anchor = string.IsNullOrEmpty(uri.Fragment) ? null : Uri.UnescapeDataString(uri.Fragment.TrimStart('#'));

            // Folders are opened by the shell, Markdown and text files in the viewer, other
            // existing files by their associated program.
            if (Directory.Exists(path))
            {
                OpenExternal(path);
            }
            else if (MarkdownExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
            {
                // A link to the shown file only scrolls, without re-rendering. A missing Markdown
                // target reaches OpenFile, which reports it as not found.
                if (string.Equals(path, _currentFile, StringComparison.OrdinalIgnoreCase))
                    Post(new { type = "scrollTo", anchor });
                else
                    OpenFile(path, anchor: anchor);
            }
            else if (File.Exists(path))
            {
                OpenExternal(path);
            }
            else
            {
                Post(new { type = "error", title = "Verknüpftes Ziel nicht gefunden", detail = path });
            }
            return;
        }

        // Other schemes, such as javascript or file, are dropped without action.
        if (uri.Scheme is "http" or "https" or "mailto" or "tel")
            OpenExternal(href);
    }

    private static void OpenExternal(string target)
    {
        try
        {
            // UseShellExecute lets the shell pick the handler for a URL, folder or file; any
            // failure is silently ignored.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true });
        }
        catch { /* ignore */ }
    }

    // ---------------------------------------------------------------------
    // PDF & HTML export
    // ---------------------------------------------------------------------

    private async Task ExportPdfAsync()
    {
        if (_currentFile is null) return;
        var dialog = new SaveFileDialog
        {
            Title = "Als PDF exportieren",
            Filter = "PDF-Dokument|*.pdf",
            FileName = Path.GetFileNameWithoutExtension(_currentFile) + ".pdf",
            InitialDirectory = Path.GetDirectoryName(_currentFile)
        };
        // The page is told printing is done even on cancel, so it can leave its export state.
        if (dialog.ShowDialog(this) != true)
        {
            Post(new { type = "printDone" });
            return;
        }

        // A null text clears the busy indicator again once printing has finished.
        Post(new { type = "busy", text = "PDF wird erstellt …" });
        var ok = await Web.CoreWebView2.PrintToPdfAsync(dialog.FileName, CreatePdfSettings());
        Post(new { type = "busy", text = (string?)null });
        Post(new { type = "printDone" });

        if (ok) Toast("PDF gespeichert: " + Path.GetFileName(dialog.FileName), "success");
        else Post(new { type = "error", title = "PDF-Export fehlgeschlagen", detail = dialog.FileName });
    }

    private CoreWebView2PrintSettings CreatePdfSettings()
    {
        // Backgrounds are printed and all margins set to zero, so the PDF looks like the page's
        // own styling; the browser header and footer are left out.
        var settings = Web.CoreWebView2.Environment.CreatePrintSettings();
        settings.ShouldPrintBackgrounds = true;
        settings.ShouldPrintHeaderAndFooter = false;
        settings.MarginTop = settings.MarginBottom = settings.MarginLeft = settings.MarginRight = 0;
        return settings;
    }

    private void ExportHtml(string articleHtml, string theme)
    {
        if (_currentFile is null) return;
        var dialog = new SaveFileDialog
        {
            Title = "Als HTML exportieren",
            Filter = "HTML-Dokument|*.html",
            FileName = Path.GetFileNameWithoutExtension(_currentFile) + ".html",
            InitialDirectory = Path.GetDirectoryName(_currentFile)
        };
        if (dialog.ShowDialog(this) != true) return;

        try
        {
            // The stylesheets are read from the web folder and inlined, so the exported file needs
            // no other files.
            var css = EmbedFonts(File.ReadAllText(Path.Combine(_webDir, "css", "content.css")));
            // Any theme other than "dark" gets the light highlighting styles.
            var hljs = File.ReadAllText(Path.Combine(_webDir, "vendor",
                theme == "dark" ? "hljs-dark.css" : "hljs-light.css"));
            // The title is HTML-encoded, while the article HTML from the page is inserted as it
            // is.
            var title = System.Net.WebUtility.HtmlEncode(Path.GetFileNameWithoutExtension(_currentFile));

            // The $$ raw string uses {{...}} for interpolation, so the single braces of the CSS
            // rules stay literal.
            var document = $$"""
                <!DOCTYPE html>
                <html lang="de" data-theme="{{theme}}">
                <head>
                <meta charset="utf-8">
                <meta name="viewport" content="width=device-width, initial-scale=1">
                <meta name="generator" content="DrareRen MD Viewer {{AppInfo.Version}} – {{AppInfo.Copyright}}">
                <title>{{title}}</title>
                <style>
                {{css}}
                {{hljs}}
                body { margin: 0; background: var(--bg); }
                .export-wrap { max-width: 900px; margin: 0 auto; padding: 48px 32px 64px; }
                </style>
                </head>
                <body>
                <div class="export-wrap"><article class="markdown-body">
                {{articleHtml}}
                </article></div>
                </body>
                </html>
                """;
            // UTF8Encoding(false) writes no byte-order mark, matching the charset meta tag.
            File.WriteAllText(dialog.FileName, document, new UTF8Encoding(false));
            Toast("HTML gespeichert: " + Path.GetFileName(dialog.FileName), "success");
        }
        catch (Exception ex)
        {
            Post(new { type = "error", title = "HTML-Export fehlgeschlagen", detail = ex.Message });
        }
    }

    /// <summary>
    /// Inlines each url(../fonts/NAME) as a base64 data URI; for example url(../fonts/a.woff2)
    /// becomes url(data:font/woff2;base64,...). References whose file is missing stay unchanged.
    /// </summary>
    private string EmbedFonts(string css) =>
        System.Text.RegularExpressions.Regex.Replace(css, @"url\(\.\./fonts/([^)]+)\)", match =>
        {
            var path = Path.Combine(_webDir, "fonts", match.Groups[1].Value);
            if (!File.Exists(path)) return match.Value;
            return "url(data:font/woff2;base64," + Convert.ToBase64String(File.ReadAllBytes(path)) + ")";
        });

    // ---------------------------------------------------------------------
    // URL ⇄ path mapping
    // ---------------------------------------------------------------------

    private static string PathToDocUrl(string folder)
    {
        // UNC paths get a "unc/" prefix because an empty first segment would be lost:
        // \\srv\share\dir becomes unc/srv/share/dir, which DocUrlToPath turns back into
        // \\srv\share\dir.
        var unc = folder.StartsWith(@"\\") ? "unc/" + folder[2..] : folder;
        var segments = unc.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(Uri.EscapeDataString);
        // The trailing slash makes relative references resolve inside the folder rather than
        // beside it.
        return $"https://{DocHost}/{string.Join('/', segments)}/";
    }

    private static string? DocUrlToPath(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
        // Reverses PathToDocUrl: "/C%3A/My%20Docs/a.png" becomes "C:/My Docs/a.png", then "C:\My
        // Docs\a.png". A bare host with no path yields null.
        var relative = Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/'));
        if (relative.Length == 0) return null;

        var windowsPath = relative.StartsWith("unc/", StringComparison.OrdinalIgnoreCase)
            ? @"\\" + relative[4..].Replace('/', '\\')
            : relative.Replace('/', '\\');

        // GetFullPath collapses ".." segments; paths it rejects map to null, which callers treat
        // as not found.
        try { return Path.GetFullPath(windowsPath); }
        catch { return null; }
    }

    // ---------------------------------------------------------------------
    // Window bounds persistence
    // ---------------------------------------------------------------------

    private void RestoreWindowBounds()
    {
        Width = _settings.WindowWidth;
        Height = _settings.WindowHeight;

        // The saved position is used only if its top-left corner lies on the virtual screen with
        // at least 100 pixels to the right and bottom edges. With a 1920-wide screen starting at
        // 0, left 1850 fails because 1950 is not less than 1920, so the default position is kept.
        if (_settings.WindowLeft is { } left && _settings.WindowTop is { } top &&
            left >= SystemParameters.VirtualScreenLeft && top >= SystemParameters.VirtualScreenTop &&
            left + 100 < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth &&
            top + 100 < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = left;
            Top = top;
        }

        // Maximizing after setting the bounds keeps those bounds as the size to restore to.
        if (_settings.WindowMaximized) WindowState = WindowState.Maximized;
    }

    private void SaveWindowBounds()
    {
        _settings.WindowMaximized = WindowState == WindowState.Maximized;
        // When maximized or minimized, RestoreBounds holds the normal-state rectangle, so the
        // stored size is the one to restore to, not the screen size.
        var bounds = WindowState == WindowState.Normal
            ? new Rect(Left, Top, Width, Height)
            : RestoreBounds;
        _settings.WindowLeft = bounds.Left;
        _settings.WindowTop = bounds.Top;
        _settings.WindowWidth = bounds.Width;
        _settings.WindowHeight = bounds.Height;
        _settings.Save();
        // The watcher is disposed here because closing the window is the last point this class
        // sees.
        _watcher?.Dispose();
    }
}
