/*
 * Builds reusable QuestPDF layout pieces for invoice and receipt PDFs, and a page that can print a
 * sales invoice twice on one A4 sheet. The receipt footer adds notes only when present, then a
 * spacer, the signature row and a fixed grey line, all appended in order to the caller's column.
 * The cell and summary-row helpers each add one styled table cell or column row, and differ only
 * in borders, padding, colours and fixed widths. The dual-copy builder sets up the page and then
 * calls DualHalf once with "ORIGINAL" and, when copies is two or more, again with "DUPLICATE
 * COPY", with a cut-line row between them.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Models;

namespace IxsaRio.App.Services;

public static partial class InvoicePdfGenerator
{
    // ─────────────────────────────────────────────────────────────────────────
    //  RECEIPT  (Payment In)
    //  Optional notes, spacer, signature row.
    //  Italic grey footer.
    // ─────────────────────────────────────────────────────────────────────────
    private static void ReceiptNotesAndFooter(
        ColumnDescriptor col,
        PaymentIn p,
        Company co)
    {
        // IsNullOrEmpty skips both a null and an empty Notes value, so no lone "Notes:" label is
        // printed. Whitespace-only notes still pass this check.
        if (!string.IsNullOrEmpty(p.Notes))
            col.Item().PaddingTop(10)
               .Text(t =>
               {
                   // The label and the text are two spans in one text block, so the notes wrap as
                   // one paragraph after the bold label.
                   t.Span("Notes: ").FontSize(8).Bold();
                   t.Span(p.Notes).FontSize(8);
               });

        // ── Spacer before the signature row ─────────────────────────────────
        col.Item().Height(24);
        // The signature row is appended after the spacer, so the 24-point gap always sits between
        // the notes (or the content above) and the signature border.
        ReceiptSignatureRow(col, p, co);

        // This line is appended last, so it always sits below the signature row.
        col.Item().PaddingTop(10).AlignCenter()
           .Text("This is a computer-generated document.")
           .Italic().FontSize(7).FontColor("#888888");
    }


    private static void ReceiptSignatureRow(
        ColumnDescriptor col,
        PaymentIn p,
        Company co)
    {
        // The top border is applied to the whole row. The row then splits into a flexible left
        // cell and a fixed 170-point right cell.
        col.Item().BorderTop(1).BorderColor("#CCCCCC").PaddingTop(8)
           .Row(row =>
           {
               // Left: thank-you note
               row.RelativeItem(1)
                  .Text("Received with thanks.")
                  .FontSize(9).Bold();

               // Right: sig image + line + auth label + company line
               row.ConstantItem(170).AlignRight().Column(sig =>
               {
                   // The property pattern matches only a non-null array with at least one byte, so
                   // a null or empty image adds no image item.
                   if (co.SignatureImage is { Length: > 0 })
                       sig.Item().MaxHeight(45).AlignRight()
                          .Image(co.SignatureImage).FitArea();

                   // The signature line is the top border of the "Authorised Signatory" label, so
                   // it is drawn whether or not an image is present.
                   sig.Item().BorderTop(1)
                      .BorderColor("#999999").PaddingTop(3).AlignCenter()
                      .Text("Authorised Signatory")
                      .FontSize(7.5f).Italic();

                   // The company name is interpolated as given, so a null name prints as just "For
                   // ".
                   sig.Item().AlignCenter()
                      .Text($"For {co.CompanyName}")
                      .FontSize(7.5f).Bold();
               });
           });
    }

    // ═════════════════════════════════════════════════════════════════════════
    //  TABLE CELL / ROW HELPERS
    // ═════════════════════════════════════════════════════════════════════════

    // ── Type 1 & 3: clean bottom-line cells ──────────────────────────────────
    private static void TD(TableDescriptor t, string bg, string text, bool right = false, bool bold = false)
    {
        // Every cell gets a 0.4-point bottom border and 4 points of padding on each side, and the
        // background is whatever colour string the caller passes in.
        var c = t.Cell().Background(bg).BorderBottom(0.4f).BorderColor("#CCCCCC")
                 .PaddingVertical(4).PaddingHorizontal(4);
        // Both branches return the text descriptor, so the font size and bold below apply to
        // either alignment.
        var tx = right ? c.AlignRight().Text(text) : c.Text(text);
        // Bold is added only when requested. Otherwise the text keeps the page's default weight,
        // with the size forced to 8.
        tx.FontSize(8); if (bold) tx.Bold();
    }

    private static void MinTD(TableDescriptor t, string text, bool right = false, bool bold = false)
    {
        // This cell has no background and a lighter bottom border than TD.
        var c = t.Cell().BorderBottom(0.4f).BorderColor("#DDDDDD")
                 .PaddingVertical(4).PaddingHorizontal(4);
        var tx = right ? c.AlignRight().Text(text) : c.Text(text);
        tx.FontSize(8); if (bold) tx.Bold();
    }

    // ── Type 2 / 4 / 5: full grid-border cells ───────────────────────────────
    private static void BoxTD(TableDescriptor t, string text, bool r = false, bool bold = false)
    {
        // Border(0.5f) draws all four sides. Neighbouring cells therefore show both of their
        // shared edges together.
        var c = t.Cell().Border(0.5f).BorderColor("#444444")
                 .PaddingVertical(4).PaddingHorizontal(4);
        var tx = r ? c.AlignRight().Text(text) : c.Text(text);
        tx.FontSize(8); if (bold) tx.Bold();
    }

    /// <summary>
    /// This cell uses the same background, border and padding values as TD.
    /// </summary>
    private static void CmpTD(TableDescriptor t, string bg, string text, bool right = false, bool bold = false)
    {
        var c = t.Cell().Background(bg).BorderBottom(0.4f).BorderColor("#CCCCCC")
                 .PaddingVertical(4).PaddingHorizontal(4);
        var tx = right ? c.AlignRight().Text(text) : c.Text(text);
        tx.FontSize(8); if (bold) tx.Bold();
    }

    // ── Summary rows (right-hand money box in normal templates) ──────────────
    private static void SR(ColumnDescriptor col, string label, string value)
        => col.Item().BorderBottom(0.4f).BorderColor("#DDDDDD").PaddingVertical(4).PaddingHorizontal(6)
              .Row(r =>
              {
                  // The label takes whatever width remains after the fixed value cell. For
                  // example, in a 250-point column, 250 − 12 padding − 92 = 146 points are left
                  // for the label.
                  r.RelativeItem(1).Text(label).FontSize(8.5f).FontColor("#444444");
                  r.ConstantItem(92).AlignRight().Text(value).FontSize(8.5f);
              });

    // ── Minimal summary row ──────────────────────────────────────────────────
    private static void MinSR(ColumnDescriptor col, string label, string value)
        => col.Item().PaddingVertical(3)
              .Row(r =>
              {
                  // This row has no border or horizontal padding, so the label gets the column
                  // width minus the 90-point value cell.
                  r.RelativeItem(1).Text(label).FontSize(8.5f).FontColor("#555555");
                  r.ConstantItem(90).AlignRight().Text(value).FontSize(8.5f);
              });

    // ── Boxed summary row (with border) ─────────────────────────────────────
    private static void BoxSR(ColumnDescriptor col, string label, string value)
        => col.Item().Border(0.5f).BorderColor("#444444").PaddingVertical(4).PaddingHorizontal(5)
              .Row(r =>
              {
                  // Each boxed row draws its own full border, so stacked rows show both the top
                  // and bottom edges where they meet.
                  r.RelativeItem(1).Text(label).FontSize(8.5f).FontColor("#333333");
                  r.ConstantItem(95).AlignRight().Text(value).FontSize(8.5f);
              });

    // ── Compact summary row (normal, for box-layout templates) ───────────────
    private static void CmpSR(ColumnDescriptor col, string label, string value)
        => col.Item().BorderBottom(0.4f).BorderColor("#DDDDDD").PaddingVertical(4).PaddingHorizontal(5)
              .Row(r =>
              {
                  // This row keeps the 92-point value cell of SR, but with 5 points of side
                  // padding instead of 6.
                  r.RelativeItem(1).Text(label).FontSize(8.5f).FontColor("#444444");
                  r.ConstantItem(92).AlignRight().Text(value).FontSize(8.5f);
              });

    // ── Terms box helpers ────────────────────────────────────────────────────
    private static void MBox(ColumnDescriptor col, string label, string value)
        => col.Item().BorderBottom(0.4f).BorderColor("#DDDDDD").PaddingVertical(3).PaddingHorizontal(4)
              .Row(r =>
              {
                  // Here the label, not the value, has the fixed width (78 points), and the value
                  // is bold and takes the rest.
                  r.ConstantItem(78).Text(label).FontSize(7.5f).FontColor("#666666");
                  r.RelativeItem(1).Text(value).FontSize(7.5f).Bold();
              });

    /// <summary>
    /// This row is like MBox but with a narrower 70-point label, a thicker and darker bottom
    /// border, and less side padding.
    /// </summary>
    private static void BMBox(ColumnDescriptor col, string label, string value)
        => col.Item().BorderBottom(0.5f).BorderColor("#CCCCCC").PaddingVertical(3).PaddingHorizontal(2)
              .Row(r =>
              {
                  r.ConstantItem(70).Text(label).FontSize(7.5f).FontColor("#666666");
                  r.RelativeItem(1).Text(value).FontSize(7.5f).Bold();
              });

    // ═════════════════════════════════════════════════════════════════════════
    //  DUAL-COPY PAGE BUILDER
    //
    //  Renders the ORIGINAL copy in the top half and a DUPLICATE copy in the
    //  bottom half of a single A4 page, separated by a dashed cut-line.
    //  The `template` string selects which template is used for both halves.
    // ═════════════════════════════════════════════════════════════════════════
    private static void DualCopyPage(
        PageDescriptor page,
        SalesInvoice inv,
        Company co,
        string template,
        int copies = 2)
    {
        // A4 is 595 × 842 points. With these margins, the content area is 595 − 50 = 545 points
        // wide and 842 − 14 − 10 = 818 points tall.
        page.Size(PageSizes.A4);
        page.MarginHorizontal(25);
        page.MarginTop(14);
        page.MarginBottom(10);
        // This default style is the base text style for the page, so helpers that set only the
        // size or weight still get Arial in near-black.
        page.DefaultTextStyle(x => x.FontSize(8).FontFamily("Arial").FontColor("#111111"));

        // The page has one column. The second half is added only inside the copies check, so
        // passing copies as 1 or less renders only the ORIGINAL half.
        page.Content().Column(col =>
        {
            // ── ORIGINAL copy ────────────────────────────────────────────────
            col.Item().Element(c => DualHalf(c, inv, co, "ORIGINAL", template));

            // ── Cut-line + DUPLICATE copy (skipped when copies == 1) ─────────
            if (copies >= 2)
            {
                // The two relative items share the width left after the three auto-sized text
                // items equally, so the dashed label stays centred between the two lines.
                col.Item().PaddingVertical(5).Row(row =>
                {
                    // Every part of the cut-line uses the same light grey, so it reads as a guide
                    // rather than invoice content.
                    row.AutoItem().Text("✂ ").FontSize(9).FontColor("#BBBBBB");

                    // PaddingTop(4) moves the rule down from the top of the row, which lowers it
                    // into line with the text.
                    row.RelativeItem()
                       .PaddingTop(4)
                       .LineHorizontal(0.8f)
                       .LineColor("#BBBBBB");

                    row.AutoItem()
                       .Text("  ORIGINAL ABOVE  |  DUPLICATE BELOW  ")
                       .Italic().FontSize(6.5f).FontColor("#BBBBBB");

                    row.RelativeItem()
                       .PaddingTop(4)
                       .LineHorizontal(0.8f)
                       .LineColor("#BBBBBB");

                    row.AutoItem().Text(" ✂").FontSize(9).FontColor("#BBBBBB");
                });

                // The same invoice, company and template are passed as for the first half. Only
                // the label string differs.
                col.Item().Element(c => DualHalf(c, inv, co, "DUPLICATE COPY", template));
            }
        });
    }
}
