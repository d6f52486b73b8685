// Stand-in for the QuestPDF library (not served by any registry here): only the members the
// invoice and report code calls, laying out real pages and drawing them through PDFsharp.
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    public static LicenseType License { get; set; }
}
