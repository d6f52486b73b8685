/*
 * Adds single styled cells to QuestPDF tables and label/value rows to QuestPDF columns for the
 * invoice layouts built elsewhere in this partial class. Each table helper calls Cell() with no
 * position, so QuestPDF places the cell in the next free slot, and callers must add cells in
 * reading order. The header variants differ only in background, border, padding and font size. The
 * row helpers split a Row into a fixed-width part and a part that takes the remaining width. No
 * state is shared, and all sizes are in points.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace IxsaRio.App.Services;

/// <summary>
/// QuestPDF-based invoice PDF generator.
/// </summary>
public static partial class InvoicePdfGenerator
{
    // ── Table helpers ────────────────────────────────────────────────────

    private static void HPTD(TableDescriptor t, string text, bool right = false, bool center = false, bool bold = false)
    {
        // Body cell boxed on all four sides. The right flag is checked before center, so passing
        // both gives a right-aligned cell.
        var c = t.Cell().Border(0.4f).BorderColor("#CCCCCC").PaddingVertical(3).PaddingHorizontal(3);
        // Bold is applied to the text descriptor after the size is set, so it affects only this
        // cell's text.
        if (right) { var d = c.AlignRight().Text(text).FontSize(7.5f); if (bold) d.Bold(); }
        else if (center) { var d = c.AlignCenter().Text(text).FontSize(7.5f); if (bold) d.Bold(); }
        else { var d = c.Text(text).FontSize(7.5f); if (bold) d.Bold(); }
    }

    /// <summary>
    /// Label sits in a fixed 80pt column and the bold value fills the rest. Only a bottom rule is
    /// drawn, so stacked calls read as a ruled list.
    /// </summary>
    private static void HPMBox(ColumnDescriptor col, string label, string value) =>
        col.Item().BorderBottom(0.4f).BorderColor("#DDDDDD").PaddingVertical(2.5f).PaddingHorizontal(3)
           .Row(r =>
           {
               r.ConstantItem(80).Text(label).FontSize(7.5f).FontColor("#555555");
               r.RelativeItem().Text(value).FontSize(7.5f).Bold();
           });

    /// <summary>
    /// With highlight set, the row gets a light grey fill instead of white. The value is
    /// right-aligned in a fixed 80pt slot at the right edge.
    /// </summary>
    private static void HPSum(ColumnDescriptor col, string label, string value, bool highlight = false) =>
        col.Item()
           .Background(highlight ? "#F0F0F0" : "#FFFFFF")
           .Border(0.4f).BorderColor("#CCCCCC")
           .PaddingVertical(3.5f).PaddingHorizontal(6)
           .Row(r =>
           {
               r.RelativeItem().Text(label).FontSize(8);
               r.ConstantItem(80).AlignRight().Text(value).FontSize(8);
           });

    /// <summary>
    /// Like HPTD, but it draws only a bottom rule and has no centre option.
    /// </summary>
    private static void DualTD(TableDescriptor t, string text, bool right = false, bool bold = false)
    {
        var c = t.Cell().BorderBottom(0.4f).BorderColor("#CCCCCC").PaddingVertical(3).PaddingHorizontal(3);
        // Picks the alignment first so that the size and bold steps below run once for either
        // branch.
        var d = right ? c.AlignRight().Text(text) : c.Text(text);
        d.FontSize(7.5f);
        if (bold) d.Bold();
    }

    /// <summary>
    /// Mirrors DualMBox: the label stretches and the value sits right-aligned in an 80pt slot.
    /// </summary>
    private static void DualSR(ColumnDescriptor col, string label, string value) =>
        col.Item().BorderBottom(0.4f).BorderColor("#DDDDDD").PaddingVertical(3).PaddingHorizontal(5)
           .Row(r =>
           {
               r.RelativeItem().Text(label).FontSize(7.5f).FontColor("#444444");
               r.ConstantItem(80).AlignRight().Text(value).FontSize(7.5f);
           });

    /// <summary>
    /// Tighter than HPMBox, with a 74pt label column, 7pt text and 2pt vertical padding.
    /// </summary>
    private static void DualMBox(ColumnDescriptor col, string label, string value) =>
        col.Item().BorderBottom(0.4f).BorderColor("#DDDDDD").PaddingVertical(2).PaddingHorizontal(3)
           .Row(r =>
           {
               r.ConstantItem(74).Text(label).FontSize(7).FontColor("#666666");
               r.RelativeItem().Text(value).FontSize(7).Bold();
           });

    /// <summary>
    /// Light grey fill with a 1pt darker bottom rule.
    /// </summary>
    private static void LightHeaderCell(TableDescriptor table, string text, bool right = false)
    {
        var cell = table.Cell().Background("#EEEEEE").BorderBottom(1).BorderColor("#999999").PaddingVertical(5).PaddingHorizontal(4);
        if (right) cell.AlignRight().Text(text).FontSize(8).Bold();
        else cell.Text(text).FontSize(8).Bold();
    }

    /// <summary>
    /// Draws the same cell as LightHeaderCell. Editing one does not change the other, so keep both
    /// in step if they should match.
    /// </summary>
    private static void LightHeaderCellAlt(TableDescriptor table, string text, bool right = false)
    {
        var cell = table.Cell().Background("#EEEEEE").BorderBottom(1).BorderColor("#999999").PaddingVertical(5).PaddingHorizontal(4);
        if (right) cell.AlignRight().Text(text).FontSize(8).Bold();
        else cell.Text(text).FontSize(8).Bold();
    }

    /// <summary>
    /// Has no fill. The header is set apart only by a heavier 1.5pt black bottom rule.
    /// </summary>
    private static void RuledHeaderCell(TableDescriptor table, string text, bool right = false)
    {
        var cell = table.Cell().BorderBottom(1.5f).BorderColor("#000000").PaddingVertical(5).PaddingHorizontal(4);
        if (right) cell.AlignRight().Text(text).FontSize(8).Bold();
        else cell.Text(text).FontSize(8).Bold();
    }

    private static void RuledHeaderCellAlt(TableDescriptor table, string text, bool right = false)
    {
        var cell = table.Cell().BorderBottom(1.5f).BorderColor("#000000").PaddingVertical(5).PaddingHorizontal(4);
        if (right) cell.AlignRight().Text(text).FontSize(8).Bold();
        else cell.Text(text).FontSize(8).Bold();
    }

    /// <summary>
    /// White bold text on a near-black fill, boxed on all sides.
    /// </summary>
    private static void DarkHeaderCell(TableDescriptor table, string text, bool right = false)
    {
        var cell = table.Cell().Background("#222222").Border(0.5f).BorderColor("#000000").PaddingVertical(5).PaddingHorizontal(4);
        if (right) cell.AlignRight().Text(text).FontSize(8).Bold().FontColor(Colors.White);
        else cell.Text(text).FontSize(8).Bold().FontColor(Colors.White);
    }

    private static void DarkHeaderCellAlt(TableDescriptor table, string text, bool right = false)
    {
        var cell = table.Cell().Background("#222222").Border(0.5f).BorderColor("#000000").PaddingVertical(5).PaddingHorizontal(4);
        if (right) cell.AlignRight().Text(text).FontSize(8).Bold().FontColor(Colors.White);
        else cell.Text(text).FontSize(8).Bold().FontColor(Colors.White);
    }

    /// <summary>
    /// Mid-grey fill, darker than the Light variant, with a 1pt grey bottom rule.
    /// </summary>
    private static void GreyHeaderCell(TableDescriptor table, string text, bool right = false)
    {
        var cell = table.Cell().Background("#DDDDDD").BorderBottom(1).BorderColor("#AAAAAA").PaddingVertical(5).PaddingHorizontal(4);
        if (right) cell.AlignRight().Text(text).FontSize(8).Bold();
        else cell.Text(text).FontSize(8).Bold();
    }

    private static void GreyHeaderCellAlt(TableDescriptor table, string text, bool right = false)
    {
        var cell = table.Cell().Background("#DDDDDD").BorderBottom(1).BorderColor("#AAAAAA").PaddingVertical(5).PaddingHorizontal(4);
        if (right) cell.AlignRight().Text(text).FontSize(8).Bold();
        else cell.Text(text).FontSize(8).Bold();
    }

    /// <summary>
    /// Same colours as LightHeaderCell, but with 3pt padding and 7pt text for denser tables.
    /// </summary>
    private static void CompactHeaderCell(TableDescriptor table, string t, bool right = false)
    {
        var cell = table.Cell().Background("#EEEEEE").BorderBottom(1).BorderColor("#999999").PaddingVertical(3).PaddingHorizontal(3);
        if (right) cell.AlignRight().Text(t).FontSize(7).Bold();
        else cell.Text(t).FontSize(7).Bold();
    }

    private static void CompactHeaderCellAlt(TableDescriptor table, string t, bool right = false)
    {
        var cell = table.Cell().Background("#EEEEEE").BorderBottom(1).BorderColor("#999999").PaddingVertical(3).PaddingHorizontal(3);
        if (right) cell.AlignRight().Text(t).FontSize(7).Bold();
        else cell.Text(t).FontSize(7).Bold();
    }

    /// <summary>
    /// Boxed on all sides like HPTD body cells. The right flag is checked before center.
    /// </summary>
    private static void BoxedHeaderCell(TableDescriptor table, string t, bool right = false, bool center = false)
    {
        var cell = table.Cell().Background("#E8E8E8").Border(0.5f).BorderColor("#999999").PaddingVertical(4).PaddingHorizontal(3);
        if (right) cell.AlignRight().Text(t).FontSize(7.5f).Bold();
        else if (center) cell.AlignCenter().Text(t).FontSize(7.5f).Bold();
        else cell.Text(t).FontSize(7.5f).Bold();
    }

    // Header cells of the Minimal and Boxed item tables, in the look of their body cells.
    private static void Hdr(TableDescriptor table, string t, bool right) => RuledHeaderCell(table, t, right);
    /// <summary>
    /// Never passes center, so header cells drawn through BoxTH are left- or right-aligned only.
    /// </summary>
    private static void BoxTH(TableDescriptor table, string t, bool right) => BoxedHeaderCell(table, t, right);
}
