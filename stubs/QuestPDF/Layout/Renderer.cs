// Stand-in for the QuestPDF library: pagination and drawing through PDFsharp, with an installed
// TrueType font embedded for every family name.
using System.Collections.Concurrent;
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

internal static class PdfRenderer
{
    public static void Render(IReadOnlyList<PageDescriptor> pageSets, string path)
    {
        // Each page set is cut into pages first, so that the page count is known when footers are
        // drawn.
        var pages = new List<(PageDescriptor Set, float Width, float HeaderHeight, float Room, float FooterHeight, Element Body)>();
        foreach (var set in pageSets)
        {
            var ctx = new LayoutContext(set.Style, 1, 1);
            var width = set.PageSize.Width - set.Left - set.Right;
            var headerHeight = set.HeaderSlot.Measure(ctx, width, float.PositiveInfinity).Height;
            var footerHeight = set.FooterSlot.Measure(ctx, width, float.PositiveInfinity).Height;
            var room = set.PageSize.Height - set.Top - set.Bottom - headerHeight - footerHeight;
            Element? rest = set.ContentSlot;
            while (rest != null)
            {
                var (fit, next) = rest.SplitToFit(ctx, width, room, force: true);
                pages.Add((set, width, headerHeight, room, footerHeight, fit!));
                rest = next;
            }
        }

        using var document = new PdfDocument();
        for (var i = 0; i < pages.Count; i++)
        {
            var (set, width, headerHeight, room, footerHeight, body) = pages[i];
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(set.PageSize.Width);
            page.Height = XUnit.FromPoint(set.PageSize.Height);
            using var g = XGraphics.FromPdfPage(page);
            var ctx = new LayoutContext(set.Style, i + 1, pages.Count);
            set.HeaderSlot.Draw(ctx, g, set.Left, set.Top, width, headerHeight);
            body.Draw(ctx, g, set.Left, set.Top + headerHeight, width, room);
            set.FooterSlot.Draw(ctx, g, set.Left, set.PageSize.Height - set.Bottom - footerHeight, width, footerHeight);
        }
        document.Save(path);
    }
}

internal static class Paint
{
    private static readonly ConcurrentDictionary<string, XSolidBrush> Brushes = new();

    /// <summary>"#RRGGBB".</summary>
    public static XColor Color(string hex)
    {
        var rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
        return XColor.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
    }

    public static XBrush Brush(string hex) => Brushes.GetOrAdd(hex, h => new XSolidBrush(Color(h)));
}

internal static class Fonts
{
    private const float DefaultSize = 12;
    private static readonly ConcurrentDictionary<(string, float, bool, bool), XFont> Cache = new();
    private static readonly ConcurrentDictionary<(XFont, string), float> Widths = new();
    private static readonly XGraphics Measurer;

    static Fonts()
    {
        GlobalFontSettings.FontResolver = new InstalledFontResolver();
        Measurer = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
    }

    public static XFont Get(TextStyle style)
    {
        var key = (style.Family ?? "Default", style.Size ?? DefaultSize, style.IsBold == true, style.IsItalic == true);
        return Cache.GetOrAdd(key, k => new XFont(k.Item1, k.Item2,
            (k.Item3 ? XFontStyleEx.Bold : 0) | (k.Item4 ? XFontStyleEx.Italic : 0),
            new XPdfFontOptions(PdfFontEncoding.Unicode)));
    }

    public static float Width(string text, XFont font)
    {
        // Words of many reports pass through here; the cache starts afresh once it grows large.
        if (Widths.Count > 50_000) Widths.Clear();
        return Widths.GetOrAdd((font, text), k => (float)Measurer.MeasureString(k.Item2, k.Item1).Width);
    }

    public static float LineHeight(XFont font) => (float)font.GetHeight();

    public static float Ascent(XFont font) => LineHeight(font) * font.CellAscent / font.CellSpace;
}

/// <summary>
/// Maps every family name ("Arial" and the default) to an installed TrueType font: on Linux
/// DejaVu Sans Condensed (Debian's fonts-dejavu-extra), whose widths come close to Arial's, or
/// else DejaVu Sans (fonts-dejavu-core); Arial on Windows. A missing italic face is simulated.
/// </summary>
internal sealed class InstalledFontResolver : IFontResolver
{
    private const string DejaVu = "/usr/share/fonts/truetype/dejavu";
    private static readonly string WindowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

    // Regular, bold, italic and bold italic faces of each family, in order of preference.
    private static readonly string[][] Families =
    {
        Faces(DejaVu, "DejaVuSansCondensed.ttf", "DejaVuSansCondensed-Bold.ttf", "DejaVuSansCondensed-Oblique.ttf", "DejaVuSansCondensed-BoldOblique.ttf"),
        Faces(DejaVu, "DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans-Oblique.ttf", "DejaVuSans-BoldOblique.ttf"),
        Faces(WindowsFonts, "arial.ttf", "arialbd.ttf", "ariali.ttf", "arialbi.ttf")
    };

    private static string[] Faces(string folder, params string[] files) => files.Select(f => Path.Combine(folder, f)).ToArray();

    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        var faces = Families.FirstOrDefault(f => File.Exists(f[0]))
            ?? throw new FileNotFoundException("No font found: install DejaVu Sans (fonts-dejavu-extra or fonts-dejavu-core) or Arial.");
        var wanted = faces[(isBold ? 1 : 0) + (isItalic ? 2 : 0)];
        if (File.Exists(wanted)) return new FontResolverInfo(wanted);
        var upright = isBold && File.Exists(faces[1]) ? faces[1] : faces[0];
        return new FontResolverInfo(upright, isBold && upright == faces[0], isItalic);
    }

    public byte[]? GetFont(string faceName) => File.ReadAllBytes(faceName);
}
