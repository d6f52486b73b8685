/*
 * Lays out the middle and bottom of an invoice page with QuestPDF. BoxContent draws the item
 * table, in a wider or narrower column set depending on whether ShowGST accepts the template.
 * Below the table it draws one row, with the amount in words and payment notes on the left and a
 * bordered totals box on the right. BoxFooter draws the terms, the declaration and the signature
 * block, with a closing note under them. Neither method keeps state; each draws into the container
 * it is given and reads only its arguments.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Helpers;
using IxsaRio.Core.Models;

namespace IxsaRio.App.Services;

/// <summary>
/// QuestPDF-based PDF generator for invoices. Supports Classic and GST formats,
/// with item table, GST breakdown, terms &amp; conditions, and signature block.
/// </summary>
public static partial class InvoicePdfGenerator
{
    // ═══════════════════════════════════════════════════════════════
    //  INVOICE BODY (item table, footer with words + totals)
    // ═══════════════════════════════════════════════════════════════
    /// <summary>
    /// Renders the invoice body: item table (GST or Classic variant),
    /// footer with words + totals.
    /// </summary>
    /// <param name="c">QuestPDF container to render into.</param>
    /// <param name="inv">The sales invoice data.</param>
    /// <param name="template">"Classic" or "GST".</param>
    private static void BoxContent(IContainer c, SalesInvoice inv, string template)
    {
        // Computed once, because the same flag chooses both the table layout and whether tax rows
        // appear in the totals box.
        bool isGst = ShowGST(template);
        c.Column(col =>
        {
            // Items Table
            col.Item().Table(table =>
            {
                if (isGst)
                {
                    // Ten columns: nine fixed widths adding up to 414 points, and one relative
                    // description column that takes whatever width is left.
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(24); cd.RelativeColumn(4);
                        cd.ConstantColumn(48); cd.ConstantColumn(42); cd.ConstantColumn(30);
                        cd.ConstantColumn(60); cd.ConstantColumn(52);
                        cd.ConstantColumn(60); cd.ConstantColumn(36);
                        cd.ConstantColumn(62);
                    });
                    // Header cells fill the columns in order, so their number and order must match
                    // the column definitions.
                    table.Header(h =>
                    {
                        BoxTH(h,"S.No",false);BoxTH(h,"Item Description",false);BoxTH(h,"HSN",false);
                        BoxTH(h,"Qty",true);BoxTH(h,"Unit",false);
                        BoxTH(h,"Rate (Rs)",true);BoxTH(h,"Disc%",true);
                        BoxTH(h,"Taxable (Rs)",true);BoxTH(h,"Tax%",true);BoxTH(h,"Amount (Rs)",true);
                    });
                    // When Items is null, the table is drawn with only its header.
                    if (inv.Items != null)
                    {
                        // Serial numbers come from this counter, starting at 1 and following the
                        // order of the items, not from any item field.
                        int n=0;
                        foreach (var item in inv.Items)
                        {
                            n++;
                            // QuestPDF places table cells one after another, so each row must add
                            // exactly ten cells or later rows will shift out of line.
                            BoxTD(table,n.ToString());BoxTD(table,item.ProductName??"");BoxTD(table,item.HSNCode??"");
                            // N2 formats with the current culture and two decimals, so 1234.5
                            // shows as 1,234.50 where the culture groups with commas.
                            BoxTD(table,item.Quantity.ToString("N2"),r:true);BoxTD(table,item.Unit??"");
                            BoxTD(table,item.Rate.ToString("N2"),r:true);
                            // A discount of zero or less shows as a dash, and 12.5 shows as 12.5%.
                            BoxTD(table,item.DiscountPercent>0?$"{item.DiscountPercent:N1}%":"-",r:true);
                            BoxTD(table,item.TaxableAmount.ToString("N2"),r:true);
                            BoxTD(table,$"{item.GSTRate}%",r:true);
                            BoxTD(table,item.TotalAmount.ToString("N2"),r:true,bold:true);
                        }
                    }
                }
                else
                {
                    // Seven columns: six fixed widths adding up to 308 points, plus a wider
                    // relative description column, since there are no discount or tax columns.
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(26); cd.RelativeColumn(5);
                        cd.ConstantColumn(52); cd.ConstantColumn(48); cd.ConstantColumn(34);
                        cd.ConstantColumn(72); cd.ConstantColumn(76);
                    });
                    table.Header(h =>
                    {
                        BoxTH(h,"S.No",false);BoxTH(h,"Item Description",false);BoxTH(h,"HSN",false);
                        BoxTH(h,"Qty",true);BoxTH(h,"Unit",false);BoxTH(h,"Rate (Rs)",true);BoxTH(h,"Amount (Rs)",true);
                    });
                    if (inv.Items != null)
                    {
                        int n=0;
                        foreach (var item in inv.Items)
                        {
                            n++;
                            // The same cell order as the GST row without Disc%, Taxable and Tax%,
                            // giving seven cells to match the seven columns.
                            BoxTD(table,n.ToString());BoxTD(table,item.ProductName??"");BoxTD(table,item.HSNCode??"");
                            BoxTD(table,item.Quantity.ToString("N2"),r:true);BoxTD(table,item.Unit??"");
                            BoxTD(table,item.Rate.ToString("N2"),r:true);BoxTD(table,item.TotalAmount.ToString("N2"),r:true,bold:true);
                        }
                    }
                }
            });

            // ═══ Footer: Amount in Words (left) + Totals (right) ═══
            col.Item().Height(10);
            col.Item().Row(row =>
            {
                // Left: amount in words + notes
                row.RelativeItem(1).Column(left =>
                {
                    // The words are made from GrandTotal, so they match the figure in the dark
                    // total band.
                    left.Item().Text(NumberToWords.ConvertToIndianWords(inv.GrandTotal)).Bold().Italic().FontSize(8.5f);
                    left.Item().PaddingTop(6).Text("Thanks for your Business!").FontSize(8f).FontColor("#555555");

                    // The Notes line is added only when Notes is non-empty.
                    if (!string.IsNullOrEmpty(inv.Notes))
                        left.Item().PaddingTop(6).Text(t=>{t.Span("Notes: ").Bold().FontSize(8);t.Span(inv.Notes).FontSize(8);});

                    // Status, amount paid and balance due are shown only when PaymentStatus is
                    // set, and Paid and Due appear together on one line.
                    if (!string.IsNullOrEmpty(inv.PaymentStatus))
                    {
                        left.Item().PaddingTop(8).Text(t=>{t.Span("Status: ").Bold().FontSize(8);t.Span(inv.PaymentStatus).FontSize(8);});
                        left.Item().Text(t=>{t.Span("Paid: Rs.").Bold().FontSize(8);t.Span(inv.AmountPaid.ToString("N2")).FontSize(8);
                            t.Span("  Due: Rs.").Bold().FontSize(8);t.Span(inv.BalanceDue.ToString("N2")).FontSize(8);});
                    }
                });

                // A fixed 12-point gap keeps the words column apart from the totals box.
                row.ConstantItem(12);

                // Right: totals table
                row.ConstantItem(205).Border(1f).BorderColor("#333333").Column(t =>
                {
                    BoxSR(t,"Sub Total (Rs)",inv.SubTotal.ToString("N2"));
                    // The discount row appears only for a positive DiscountAmount.
                    if (inv.DiscountAmount > 0) BoxSR(t,"Discount (-)",$"- {inv.DiscountAmount:N2}");
                    if (isGst)
                    {
                        // Intra-state invoices show CGST and SGST rows, and inter-state invoices
                        // show only IGST. Classic invoices skip all tax rows, even though
                        // GrandTotal still comes from the invoice.
                        if (!inv.IsInterState){BoxSR(t,"CGST",inv.TotalCGST.ToString("N2"));BoxSR(t,"SGST",inv.TotalSGST.ToString("N2"));}
                        else BoxSR(t,"IGST",inv.TotalIGST.ToString("N2"));
                        // The Cess row appears only when the cess is positive.
                        if (inv.TotalCess>0) BoxSR(t,"Cess",inv.TotalCess.ToString("N2"));
                    }
                    // Any round-off that is not zero is shown, whether it is positive or negative.
                    if (inv.RoundOff!=0) BoxSR(t,"Round Off",inv.RoundOff.ToString("N2"));
                    // Grand total row
                    t.Item().Background("#333333").PaddingVertical(7).PaddingHorizontal(5).Row(r =>
                    {
                        r.RelativeItem().Text("GRAND TOTAL").Bold().FontSize(10).FontColor("#FFFFFF");
                        // The fixed 100-point width keeps the amount right-aligned next to the
                        // label.
                        r.ConstantItem(100).AlignRight().Text($"Rs. {inv.GrandTotal:N2}").Bold().FontSize(11).FontColor("#FFFFFF");
                    });
                });
            });
        });
    }

    // ═══════════════════════════════════════════════════════════════
    //  FOOTER (Terms + Declaration + Signature)
    // ═══════════════════════════════════════════════════════════════
    /// <summary>
    /// Renders the page footer: horizontal rule, Terms & Conditions, optional signature, declaration.
    /// </summary>
    /// <param name="c">QuestPDF container.</param>
    /// <param name="co">Company profile for T&amp;C and signature.</param>
    private static void BoxFooter(IContainer c, Company co)
    {
        c.Column(col =>
        {
            // The top border draws the rule that separates the footer from the body.
            col.Item().BorderTop(1.5f).BorderColor("#222222").PaddingTop(6).Row(row =>
            {
                row.RelativeItem().Column(tc =>
                {
                    // The heading is printed even when the company has no terms text.
                    tc.Item().Text("Terms & Conditions:").Bold().FontSize(7.5f);
                    if (!string.IsNullOrEmpty(co.TermsAndConditions))
                        tc.Item().PaddingTop(2).Text(co.TermsAndConditions).FontSize(7).FontColor("#555555");
                    // The declaration is printed on every footer, whatever the company data.
                    tc.Item().PaddingTop(4).Text("I/We hereby declare that this invoice shows the actual price of the goods/services described and that all particulars are true and correct.").FontSize(6.5f).FontColor("#666666").Italic();
                });
                row.ConstantItem(170).AlignRight().Column(sig =>
                {
                    // The image is added only when the bytes are non-null and non-empty. MaxHeight
                    // with FitArea scales it to fit within 45 points.
                    if (co.SignatureImage!=null&&co.SignatureImage.Length>0)
                        sig.Item().MaxHeight(45).AlignRight().Image(co.SignatureImage).FitArea();
                    sig.Item().BorderTop(1f).BorderColor("#999999").PaddingTop(3).AlignCenter().Text("Authorised Signatory").FontSize(7.5f).Italic();
                    // If CompanyName is null, the concatenation prints only "For ".
                    sig.Item().AlignCenter().Text("For " + co.CompanyName).Bold().FontSize(7.5f);
                });
            });
            // This note sits below the row, centred across the whole footer width.
            col.Item().PaddingTop(6).AlignCenter().Text("This is a computer-generated document. No manual signature required.").FontSize(7f).FontColor("#888888").Italic();
        });
    }
}
