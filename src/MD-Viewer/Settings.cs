using System.Text.Json;

namespace DrareRen.MdViewer;

/// <summary>Single-instance, app-managed settings: persisted in
/// %AppData%\TerraCom\MD Viewer\settings.json — never a file the user must edit by hand.</summary>
public sealed class Settings
{
    /// <summary>%AppData%\TerraCom\MD Viewer — the app-managed working directory that holds settings.json.</summary>
    public static string DataDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "DrareRen", "MD Viewer");

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private static string FilePath => Path.Combine(DataDirectory, "settings.json");

    public const int MaxRecentFiles = 12;

    /// <summary>
    /// Property names are the JSON keys, so renaming one resets its stored value to the default.
    /// </summary>
    public string Theme { get; set; } = "auto";            // "auto" | "light" | "dark"
    public double Zoom { get; set; } = 1.0;
    public bool TocVisible { get; set; } = true;
    public string ContentWidth { get; set; } = "normal";   // "normal" | "wide" | "full"
    public List<string> RecentFiles { get; set; } = [];
    public double WindowWidth { get; set; } = 1280;
    public double WindowHeight { get; set; } = 860;
    public double? WindowLeft { get; set; }
    public double? WindowTop { get; set; }
    public bool WindowMaximized { get; set; }

    public static Settings Load()
    {
        try
        {
            // A file holding only JSON null deserializes to null, hence the default fallback.
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<Settings>(File.ReadAllText(FilePath)) ?? new Settings();
        }
        catch { /* corrupt/unreadable settings fall back to defaults */ }
        return new Settings();
    }

    public void Save()
    {
        try
        {
            // Needed before the first save, when the data directory does not exist yet.
            Directory.CreateDirectory(DataDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, JsonOptions));
        }
        catch { /* settings are best-effort; never crash the viewer over them */ }
    }

    public void AddRecent(string path)
    {
        // Removes every earlier entry that matches case-insensitively, so reopening a file moves
        // it to the front rather than listing it twice.
        RecentFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        RecentFiles.Insert(0, path);
        // Drops the oldest entries past the cap: with 13 entries, index 12 goes.
        if (RecentFiles.Count > MaxRecentFiles)
            RecentFiles.RemoveRange(MaxRecentFiles, RecentFiles.Count - MaxRecentFiles);
    }
}
