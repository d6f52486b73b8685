// Stand-in for the QuestPDF library: text, spans and their styles.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

public sealed class TextDescriptor
{
    private readonly TextBlock _block;
    internal TextDescriptor(TextBlock block) => _block = block;

    public TextSpanDescriptor Span(string? text)
    {
        var span = new Span { Text = text ?? "" };
        _block.Spans.Add(span);
        return new TextSpanDescriptor(span.Style);
    }

    /// <summary>
    /// QuestPDF returns a descriptor here so the page number can be styled; this returns nothing,
    /// so page numbers take only the block's style.
    /// </summary>
    public void CurrentPageNumber() => _block.Spans.Add(new Span { Dynamic = ctx => ctx.PageNumber.ToString() });
    public void TotalPages() => _block.Spans.Add(new Span { Dynamic = ctx => ctx.TotalPages.ToString() });
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => _block.Style = style(new TextStyle());
}

/// <summary>Style calls change the span in place, so a stored descriptor can be styled later.</summary>
public class TextSpanDescriptor
{
    internal readonly TextStyle Style;
    internal TextSpanDescriptor(TextStyle style) => Style = style;
}

/// <summary>A whole text element: a span that can also align its lines.</summary>
public sealed class TextBlockDescriptor : TextSpanDescriptor
{
    private readonly TextBlock _block;
    internal TextBlockDescriptor(TextStyle style, TextBlock block) : base(style) => _block = block;

    public void AlignCenter() => _block.Align = HAlign.Center;
    public void AlignRight() => _block.Align = HAlign.Right;
}

public static class TextSpanExtensions
{
    public static T FontSize<T>(this T descriptor, float size) where T : TextSpanDescriptor { descriptor.Style.Size = size; return descriptor; }
    public static T FontColor<T>(this T descriptor, string color) where T : TextSpanDescriptor { descriptor.Style.Color = color; return descriptor; }
    public static T Bold<T>(this T descriptor) where T : TextSpanDescriptor { descriptor.Style.IsBold = true; return descriptor; }
    public static T Italic<T>(this T descriptor) where T : TextSpanDescriptor { descriptor.Style.IsItalic = true; return descriptor; }
}
