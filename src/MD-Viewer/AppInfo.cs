using System;
using System.Reflection;

namespace DrareRen.MdViewer;

/// <summary>
/// Statische Applikations- und Firmenstammdaten.
/// </summary>
public static class AppInfo
{
    public const string ProductName    = "DrareRen MD Viewer";
    public const string CompanyName    = "DrareRen GmbH";

    // Anschrift
    public const string Street         = "Musterstr. 1";
    public const string City           = "12345 Musterstadt";
    public const string Country        = "Deutschland";

    // Kontakt
    public const string Phone          = "+49 000 000000";
    public const string Email          = "info@vendor.example";
    public const string Website        = "https://www.vendor.example";

    // Copyright
    public const int    CopyrightYear  = 2026;

    public static string Copyright => $"© {CopyrightYear} {CompanyName}";

    public static string Version
    {
        get
        {
            // The version comes from the assembly that contains this code, and 1.0.0 is used if
            // its name carries none.
            var v = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0);
            return $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }
}
