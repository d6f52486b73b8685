// Stand-in for the QuestPDF library: text layout with spans, wrapping and explicit line breaks.
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

/// <summary>
/// Lays out a paragraph of spans. Layout splits each span's text, fixed or computed for the page
/// being drawn, into line breaks, space runs and words, and packs them into lines by measured
/// width. Adjacent pieces with the same font and colour merge into one run, and a word wider than
/// the line breaks between characters. Measure takes the widest line and the sum of the line
/// heights. Draw shifts each line for alignment and draws its runs on the line's ascent. Lines are
/// cached per width and page style unless a span is dynamic.
/// </summary>
internal sealed class Span
{
    public string Text = "";
    /// <summary>Text known only when the page is drawn, such as its number.</summary>
    public Func<LayoutContext, string>? Dynamic;
    public readonly TextStyle Style = new();
}

/// <summary>
/// A paragraph of spans. Words wrap within the width given and across spans; "\n" breaks the
/// line. Spaces are kept except where a line wraps.
/// </summary>
internal sealed partial class TextBlock : Element
{
    public readonly List<Span> Spans = new();
    public TextStyle Style = new();
    public HAlign? Align;

    private sealed record Run(string Text, XFont Font, string Color, float Width);
    private sealed record TextLine(List<Run> Runs, float Width, float Height, float Ascent);

    private float _cachedWidth = -1;
    private TextStyle? _cachedStyle;
    private List<TextLine> _cachedLines = new();

    // Line breaks ("\r\n" from a multi-line text box too), runs of spaces, words; a lone "\r" is dropped.
    [GeneratedRegex("\r?\n| +|[^ \r\n]+")]
    private static partial Regex Tokens();

    public override Size Measure(LayoutContext ctx, float width, float height)
    {
        var lines = Layout(ctx, width);
        return new Size(lines.Select(l => l.Width).DefaultIfEmpty(0).Max(), lines.Sum(l => l.Height));
    }

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        var align = Align ?? ctx.TextAlign ?? HAlign.Left;
        foreach (var line in Layout(ctx, width))
        {
            var cx = x + align switch
            {
                HAlign.Center => (width - line.Width) / 2,
                HAlign.Right => width - line.Width,
                _ => 0
            };
            foreach (var run in line.Runs)
            {
                g.DrawString(run.Text, run.Font, Paint.Brush(run.Color), cx, y + line.Ascent);
                cx += run.Width;
            }
            y += line.Height;
        }
    }

    private List<TextLine> Layout(LayoutContext ctx, float maxWidth)
    {
        var dynamic = Spans.Any(s => s.Dynamic != null);
        if (!dynamic && maxWidth == _cachedWidth && ctx.PageStyle == _cachedStyle) return _cachedLines;

        var blockStyle = Style.Over(ctx.PageStyle);
        var lines = new List<TextLine>();
        var runs = new List<Run>();
        var lineFont = Fonts.Get(blockStyle);
        float lineWidth = 0;
        bool wrapped = false, openLine = false;

        void Add(string text, XFont font, string color, float width)
        {
            if (runs.Count > 0 && runs[^1].Font == font && runs[^1].Color == color)
                runs[^1] = runs[^1] with { Text = runs[^1].Text + text, Width = runs[^1].Width + width };
            else
                runs.Add(new Run(text, font, color, width));
            lineWidth += width;
        }

        void EndLine(bool wrap)
        {
            // A wrapped line drops the spaces it ends with.
            while (wrap && runs.Count > 0 && runs[^1].Text.EndsWith(' '))
            {
                var last = runs[^1];
                var text = last.Text.TrimEnd(' ');
                runs.RemoveAt(runs.Count - 1);
                if (text.Length > 0) runs.Add(last with { Text = text, Width = Fonts.Width(text, last.Font) });
            }
            var fonts = runs.Count > 0 ? runs.Select(r => r.Font).ToList() : new List<XFont> { lineFont };
            lines.Add(new TextLine(runs, runs.Sum(r => r.Width), fonts.Max(Fonts.LineHeight), fonts.Max(Fonts.Ascent)));
            runs = new List<Run>();
            lineWidth = 0;
            wrapped = wrap;
        }

        foreach (var span in Spans)
        {
            var style = span.Style.Over(blockStyle);
            var font = Fonts.Get(style);
            var color = style.Color ?? "#000000";
            lineFont = font;
            foreach (Match token in Tokens().Matches(span.Dynamic?.Invoke(ctx) ?? span.Text))
            {
                var text = token.Value;
                openLine = true;
                if (text[^1] == '\n') { EndLine(false); continue; }
                if (text[0] == ' ')
                {
                    if (!(wrapped && runs.Count == 0)) Add(text, font, color, Fonts.Width(text, font));
                    continue;
                }
                var width = Fonts.Width(text, font);
                if (lineWidth + width > maxWidth + 0.01f && runs.Any(r => r.Text.Trim().Length > 0)) EndLine(true);
                if (width <= maxWidth + 0.01f) { Add(text, font, color, width); continue; }
                // A word wider than the line is broken between characters.
                foreach (var ch in text)
                {
                    var w = Fonts.Width(ch.ToString(), font);
                    if (lineWidth + w > maxWidth + 0.01f && lineWidth > 0) EndLine(true);
                    Add(ch.ToString(), font, color, w);
                }
            }
        }
        if (openLine && (runs.Count > 0 || lines.Count == 0 || !wrapped)) EndLine(false);

        if (!dynamic) (_cachedWidth, _cachedStyle, _cachedLines) = (maxWidth, ctx.PageStyle, lines);
        return lines;
    }
}
