/*
 * A module initializer points XDG_CONFIG_HOME at a fresh temp folder before any test runs, so
 * Settings reads and writes there. The tests check that AddRecent moves a repeated path to the
 * front ignoring case and caps the list. They also check that Save then Load round-trips every
 * field, and that an unparsable settings file loads as defaults.
 */
using System.Runtime.CompilerServices;

namespace DrareRen.MdViewer.Tests;

public class SettingsTests
{
    /// <summary>
    /// Runs once when the test assembly loads, ahead of every test, so the variable is already set
    /// when Settings first looks for its folder.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryAppData()
    {
        // CreateTempSubdirectory appends a random suffix to the prefix, so each run gets its own
        // empty folder.
        var folder = Directory.CreateTempSubdirectory("mdviewer-tests").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
    }

    [Fact]
    public void AddRecent_MovesExistingToFrontAndKeepsMaximum()
    {
        var settings = new Settings();
        for (var i = 0; i < Settings.MaxRecentFiles; i++)
            settings.AddRecent($@"C:\docs\{i}.md");

        // This differs from entry 3 only in case, so it replaces that entry at the front under its
        // new spelling rather than adding a duplicate.
        settings.AddRecent(@"c:\DOCS\3.md");
        // Trace: the loop leaves 11.md down to 0.md, the re-add makes 3, 11, 10 … 0, and this add
        // puts new.md first and pushes 0.md off the end.
        settings.AddRecent(@"C:\docs\new.md");

        Assert.Equal(Settings.MaxRecentFiles, settings.RecentFiles.Count);
        Assert.Equal([@"C:\docs\new.md", @"c:\DOCS\3.md", @"C:\docs\11.md"], settings.RecentFiles.Take(3));
        Assert.DoesNotContain(@"C:\docs\3.md", settings.RecentFiles);
        Assert.DoesNotContain(@"C:\docs\0.md", settings.RecentFiles);
    }

    [Fact]
    public void SaveThenLoad_KeepsSettings_AndCorruptFileGivesDefaults()
    {
        // Confirms the redirect took effect before Save writes anything.
        Assert.StartsWith(Path.GetTempPath(), Settings.DataDirectory);
        var saved = new Settings { Theme = "dark", Zoom = 1.3, TocVisible = false, ContentWidth = "wide",
                                   WindowLeft = 40, WindowTop = 50, WindowWidth = 900, WindowMaximized = true };
        saved.AddRecent("/docs/a.md");
        saved.Save();

        var loaded = Settings.Load();
        Assert.Equal(("dark", 1.3, false, "wide"), (loaded.Theme, loaded.Zoom, loaded.TocVisible, loaded.ContentWidth));
        Assert.Equal(["/docs/a.md"], loaded.RecentFiles);
        // WindowHeight is never set above, so the expected 860 is the value a new Settings already
        // holds, kept through the round-trip.
        Assert.Equal((40, 50, 900, 860, true),
            (loaded.WindowLeft, loaded.WindowTop, loaded.WindowWidth, loaded.WindowHeight, loaded.WindowMaximized));

        // Overwrites the file Save just wrote, so Load must recover from a parse failure rather
        // than throw.
        File.WriteAllText(Path.Combine(Settings.DataDirectory, "settings.json"), "{ not json");
        var fallback = Settings.Load();
        Assert.Equal(("auto", 1.0, 0), (fallback.Theme, fallback.Zoom, fallback.RecentFiles.Count));
    }
}
