// Stand-in for the QuestPDF library: the layout elements behind the fluent calls.
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

internal enum HAlign { Left, Center, Right }

/// <summary>What an element needs while it is measured or drawn on a page.</summary>
internal sealed record LayoutContext(TextStyle PageStyle, int PageNumber, int TotalPages, HAlign? TextAlign = null);

internal readonly record struct Size(float Width, float Height);

internal abstract class Element
{
    protected const float Infinite = float.PositiveInfinity;
    private const float Tolerance = 0.01f;

    /// <summary>Natural size within the width; the height is a limit only images scale to.</summary>
    public abstract Size Measure(LayoutContext ctx, float width, float height);

    /// <summary>Draws the element into the box it is given.</summary>
    public abstract void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height);

    /// <summary>
    /// The part that fits in the height and the part left for the next page. With force set
    /// something is always placed, so a page never stays empty.
    /// </summary>
    public (Element? Fit, Element? Remainder) SplitToFit(LayoutContext ctx, float width, float height, bool force) =>
        Measure(ctx, width, Infinite).Height <= height + Tolerance ? (this, null) : Split(ctx, width, height, force);

    /// <summary>Elements that cannot split move whole to the next page.</summary>
    protected virtual (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float height, bool force) =>
        force ? (this, null) : (null, this);

    protected static float HeightOf(Element e, LayoutContext ctx, float width) => e.Measure(ctx, width, Infinite).Height;
}

/// <summary>The slot behind IContainer; decorators derive from it and wrap their child.</summary>
internal class Container : Element, IContainer
{
    public Element? Child;

    public T Set<T>(T child) where T : Element { Child = child; return child; }

    public override Size Measure(LayoutContext ctx, float width, float height) =>
        Child?.Measure(ctx, width, height) ?? default;

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height) =>
        Child?.Draw(ctx, g, x, y, width, height);

    /// <summary>The box the child gets out of this element's box.</summary>
    protected virtual (float Width, float Height) Inner(float width, float height) => (width, height);

    /// <summary>Alignment and size limits keep their child whole.</summary>
    protected virtual bool MovesWhole => false;

    /// <summary>A decorator splits with its child and wraps each piece, so it shows on every page.</summary>
    protected override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float height, bool force)
    {
        if (Child == null || MovesWhole) return base.Split(ctx, width, height, force);
        var (w, h) = Inner(width, height);
        var (fit, rest) = Child.SplitToFit(ctx, w, h, force);
        return (fit == null ? null : With(fit), rest == null ? null : With(rest));
    }

    private Container With(Element child)
    {
        var copy = (Container)MemberwiseClone();
        copy.Child = child;
        return copy;
    }
}

internal sealed class Padding : Container
{
    public float Left, Top, Right, Bottom;

    protected override (float Width, float Height) Inner(float width, float height) =>
        (Math.Max(0, width - Left - Right), height - Top - Bottom);

    public override Size Measure(LayoutContext ctx, float width, float height)
    {
        var (w, h) = Inner(width, height);
        var size = base.Measure(ctx, w, h);
        return new Size(size.Width + Left + Right, size.Height + Top + Bottom);
    }

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        var (w, h) = Inner(width, height);
        base.Draw(ctx, g, x + Left, y + Top, w, h);
    }
}

/// <summary>Border lines centred on the edges; they take no layout space.</summary>
internal sealed class Border : Container
{
    public float Left, Top, Right, Bottom;
    public string Color = "#000000";

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        base.Draw(ctx, g, x, y, width, height);
        var color = Paint.Color(Color);
        void Line(float thickness, float x1, float y1, float x2, float y2)
        {
            if (thickness > 0) g.DrawLine(new XPen(color, thickness), x1, y1, x2, y2);
        }
        Line(Top, x, y, x + width, y);
        Line(Bottom, x, y + height, x + width, y + height);
        Line(Left, x, y, x, y + height);
        Line(Right, x + width, y, x + width, y + height);
    }
}

internal sealed class Background : Container
{
    public string Color = "#FFFFFF";

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        g.DrawRectangle(Paint.Brush(Color), x, y, width, height);
        base.Draw(ctx, g, x, y, width, height);
    }
}

/// <summary>
/// Shrinks the child to its measured size and places it: horizontally for Center or Right,
/// vertically for Middle. Text below takes the horizontal alignment for its lines.
/// </summary>
internal sealed class Alignment : Container
{
    public HAlign? Horizontal;
    public bool Middle;

    protected override bool MovesWhole => true;

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        var size = base.Measure(ctx, width, height);
        float w = width, h = height;
        if (Horizontal is { } align)
        {
            w = Math.Min(size.Width, width);
            x += align == HAlign.Center ? (width - w) / 2 : align == HAlign.Right ? width - w : 0;
            ctx = ctx with { TextAlign = align };
        }
        if (Middle)
        {
            h = Math.Min(size.Height, height);
            y += (height - h) / 2;
        }
        base.Draw(ctx, g, x, y, w, h);
    }
}

/// <summary>Width(n), Height(n), MaxWidth(n) and MaxHeight(n).</summary>
internal sealed class Constrained : Container
{
    public float? Width, Height, MaxWidth, MaxHeight;

    protected override (float Width, float Height) Inner(float width, float height) =>
        (Width ?? Math.Min(width, MaxWidth ?? Infinite), Height ?? Math.Min(height, MaxHeight ?? Infinite));

    protected override bool MovesWhole => true;

    public override Size Measure(LayoutContext ctx, float width, float height)
    {
        var (w, h) = Inner(width, height);
        var size = base.Measure(ctx, w, h);
        return new Size(Width ?? Math.Min(size.Width, w), Height ?? Math.Min(size.Height, h));
    }

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        var (w, h) = Inner(width, height);
        base.Draw(ctx, g, x, y, w, h);
    }
}

internal sealed class Line : Element
{
    public float Thickness;
    public string Color = "#000000";

    public override Size Measure(LayoutContext ctx, float width, float height) => new(0, Thickness);

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height) =>
        g.DrawLine(new XPen(Paint.Color(Color), Thickness), x, y + Thickness / 2, x + width, y + Thickness / 2);
}

/// <summary>A PNG or JPEG image; with FitArea it scales, keeping its proportions, to the space given.</summary>
internal sealed class Image : Element
{
    private readonly XImage _image;
    public bool FitArea;

    public Image(byte[] data) => _image = XImage.FromStream(new MemoryStream(data));

    public override Size Measure(LayoutContext ctx, float width, float height)
    {
        float w = (float)_image.PointWidth, h = (float)_image.PointHeight;
        if (!FitArea) return new Size(w, h);
        var scale = Math.Min(width / w, height / h);
        return float.IsInfinity(scale) ? new Size(w, h) : new Size(w * scale, h * scale);
    }

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        var size = Measure(ctx, width, height);
        g.DrawImage(_image, x, y, size.Width, size.Height);
    }
}
