// Stand-in for the QuestPDF library: column, row and table layout.
using PdfSharp.Drawing;

namespace QuestPDF.Layout;

/// <summary>Items stacked with no spacing, each drawn at the full column width.</summary>
internal sealed class Column : Element
{
    public readonly List<Container> Items = new();

    public override Size Measure(LayoutContext ctx, float width, float height)
    {
        float w = 0, h = 0;
        foreach (var item in Items)
        {
            var size = item.Measure(ctx, width, Infinite);
            w = Math.Max(w, size.Width);
            h += size.Height;
        }
        return new Size(w, h);
    }

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        foreach (var item in Items)
        {
            var h = HeightOf(item, ctx, width);
            item.Draw(ctx, g, x, y, width, h);
            y += h;
        }
    }

    /// <summary>Splits between items; the item that straddles the page end splits in turn.</summary>
    protected override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float height, bool force)
    {
        float used = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var h = HeightOf(Items[i], ctx, width);
            if (used + h <= height) { used += h; continue; }
            var (fit, rest) = Items[i].SplitToFit(ctx, width, height - used, force && i == 0);
            var fitItems = Items.Take(i).Concat(fit is Container f ? new[] { f } : []).ToList();
            var restItems = (rest is Container r ? new[] { r } : []).Concat(Items.Skip(i + 1)).ToList();
            if (fitItems.Count == 0) return (null, this);
            return (With(fitItems), restItems.Count == 0 ? null : With(restItems));
        }
        return (this, null);
    }

    private static Column With(List<Container> items)
    {
        var column = new Column();
        column.Items.AddRange(items);
        return column;
    }
}

internal enum ItemKind { Constant, Relative, Auto }

/// <summary>
/// Constant items have a fixed width, auto items the width of their text on one line, relative
/// items share the rest. Every item is drawn at the height of the tallest.
/// </summary>
internal sealed class Row : Element
{
    public readonly List<(ItemKind Kind, float Size, Container Item)> Items = new();

    private float[] Widths(LayoutContext ctx, float width)
    {
        var widths = Items.Select(i => i.Kind switch
        {
            ItemKind.Constant => i.Size,
            ItemKind.Auto => i.Item.Measure(ctx, Infinite, Infinite).Width,
            _ => 0
        }).ToArray();
        var weights = Items.Where(i => i.Kind == ItemKind.Relative).Sum(i => i.Size);
        var left = Math.Max(0, width - widths.Sum());
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Kind == ItemKind.Relative) widths[i] = left * Items[i].Size / weights;
        return widths;
    }

    public override Size Measure(LayoutContext ctx, float width, float height)
    {
        var widths = Widths(ctx, width);
        var h = Items.Select((item, i) => HeightOf(item.Item, ctx, widths[i])).DefaultIfEmpty(0).Max();
        return new Size(Items.Any(i => i.Kind == ItemKind.Relative) ? width : widths.Sum(), h);
    }

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        var widths = Widths(ctx, width);
        for (var i = 0; i < Items.Count; i++)
        {
            Items[i].Item.Draw(ctx, g, x, y, widths[i], height);
            x += widths[i];
        }
    }
}

/// <summary>
/// Cells fill the columns in reading order. A table splits between rows and repeats its header
/// at the top of every page it spans.
/// </summary>
internal sealed class Table : Element
{
    public readonly List<(bool Constant, float Size)> Columns = new();
    public List<Container> HeaderCells = new();
    public List<Container> Cells = new();

    private float[] Widths(float width)
    {
        var fixedWidth = Columns.Where(c => c.Constant).Sum(c => c.Size);
        var weights = Columns.Where(c => !c.Constant).Sum(c => c.Size);
        var left = Math.Max(0, width - fixedWidth);
        return Columns.Select(c => c.Constant ? c.Size : left * c.Size / weights).ToArray();
    }

    /// <summary>
    /// Unlike QuestPDF, cells cannot span rows or columns or be placed at a chosen row and column:
    /// each takes the next column slot, and a final short chunk becomes a short row.
    /// </summary>
    private List<List<Container>> Rows(List<Container> cells) =>
        Columns.Count == 0 ? new() : cells.Chunk(Columns.Count).Select(r => r.ToList()).ToList();

    private static float RowHeight(LayoutContext ctx, List<Container> row, float[] widths) =>
        row.Select((cell, i) => HeightOf(cell, ctx, widths[i])).DefaultIfEmpty(0).Max();

    public override Size Measure(LayoutContext ctx, float width, float height)
    {
        var widths = Widths(width);
        var h = Rows(HeaderCells).Concat(Rows(Cells)).Sum(row => RowHeight(ctx, row, widths));
        return new Size(Columns.Any(c => !c.Constant) ? width : widths.Sum(), h);
    }

    public override void Draw(LayoutContext ctx, XGraphics g, float x, float y, float width, float height)
    {
        var widths = Widths(width);
        foreach (var row in Rows(HeaderCells).Concat(Rows(Cells)))
        {
            var h = RowHeight(ctx, row, widths);
            var cx = x;
            for (var i = 0; i < row.Count; i++)
            {
                row[i].Draw(ctx, g, cx, y, widths[i], h);
                cx += widths[i];
            }
            y += h;
        }
    }

    protected override (Element? Fit, Element? Remainder) Split(LayoutContext ctx, float width, float height, bool force)
    {
        var widths = Widths(width);
        var used = Rows(HeaderCells).Sum(row => RowHeight(ctx, row, widths));
        var rows = Rows(Cells);
        var count = 0;
        for (; count < rows.Count; count++)
        {
            var rowHeight = RowHeight(ctx, rows[count], widths);
            if (used + rowHeight > height) break;
            used += rowHeight;
        }
        if (count == 0 && force) count = 1;
        if (count == 0) return (null, this);
        var taken = rows.Take(count).Sum(r => r.Count);
        return (With(Cells.Take(taken)), count == rows.Count ? null : With(Cells.Skip(taken)));
    }

    private Table With(IEnumerable<Container> cells)
    {
        var table = new Table { HeaderCells = HeaderCells, Cells = cells.ToList() };
        table.Columns.AddRange(Columns);
        return table;
    }
}
