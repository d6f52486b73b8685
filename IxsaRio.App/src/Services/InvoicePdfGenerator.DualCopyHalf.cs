/*
 * Renders one copy of a sales invoice into a QuestPDF container as a single bordered column of
 * five stacked bands: a company header with the document title and meta boxes, customer panels,
 * the items table, amount-in-words beside the totals box, and a bank and signature footer.
 * ShowGST(template) is evaluated once and decides both the table's column set and whether tax rows
 * appear in the totals. GetDocLabel(template) supplies the title, and copyLabel is printed beneath
 * it. All content comes from the invoice, the company and the two strings, and the method keeps no
 * state, so repeated calls with different copy labels give otherwise matching layouts.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Helpers;
using IxsaRio.Core.Models;

namespace IxsaRio.App.Services;

public static partial class InvoicePdfGenerator
{
    /// <summary>
    /// Draws the whole copy into container c and returns nothing, so the caller decides the copy's
    /// size and placement.
    /// </summary>
    private static void DualHalf(
        IContainer c,
        SalesInvoice inv,
        Company     co,
        string      copyLabel,
        string      template)
    {
        // Computed once and reused by the items table and the totals box, so the two sections
        // always agree on whether tax is shown.
        bool gst = ShowGST(template);

        c.Border(0.75f).BorderColor("#C0C0C0").Column(col =>
        {
            // HEADER
            col.Item().PaddingHorizontal(8).PaddingTop(6).PaddingBottom(5).Row(r =>
            {
                // This fixed 50-point logo slot has 6 points of right padding, so the image is
                // capped at 46 by 42 to fit. With no logo bytes (null or zero length), a 40-point
                // placeholder box shows the first character of the company name, or "Y" when the
                // name is empty.
                r.ConstantItem(50).PaddingRight(6).AlignMiddle().Column(logo =>
                {
                    if (co.Logo is { Length: > 0 })
                        logo.Item().MaxHeight(42).MaxWidth(46).Image(co.Logo).FitArea();
                    else
                        logo.Item().Width(40).Height(40).Border(1)
                            .BorderColor("#DDDDDD").AlignCenter().AlignMiddle()
                            .Text(co.CompanyName.Length > 0
                                ? co.CompanyName[0].ToString() : "Y")
                            .FontSize(18).Bold().FontColor("#BBBBBB");
                });

                // The company block takes whatever width is left after the 50-point logo slot and
                // the 182-point title column.
                r.RelativeItem().Column(left =>
                {
                    left.Item().Text(co.CompanyName).FontSize(11).Bold();
                    // Each address or contact line appears only when its leading field is
                    // non-empty. The City line still prints State and PinCode as they are, and the
                    // phone line appends Email after a separator even when Email is blank.
                    if (!string.IsNullOrEmpty(co.AddressLine1))
                        left.Item().Text(co.AddressLine1).FontSize(7);
                    if (!string.IsNullOrEmpty(co.AddressLine2))
                        left.Item().Text(co.AddressLine2).FontSize(7);
                    if (!string.IsNullOrEmpty(co.City))
                        left.Item().Text($"{co.City}, {co.State} - {co.PinCode}").FontSize(7);
                    if (!string.IsNullOrEmpty(co.Phone))
                        left.Item().Text("Ph: " + co.Phone + "  |  " + co.Email).FontSize(7);
                    if (!string.IsNullOrEmpty(co.GSTIN))
                        left.Item().Text("GSTIN: " + co.GSTIN).FontSize(7).Bold();
                    if (!string.IsNullOrEmpty(co.PAN))
                        left.Item().Text("PAN: " + co.PAN).FontSize(7);
                });

                // This fixed 182-point column stacks the title, the copy label and the DualMBox
                // meta boxes, each call given a caption and an already formatted value.
                r.ConstantItem(182).Column(right =>
                {
                    right.Item()
                        .Border(1).BorderColor("#1565C0")
                        .PaddingVertical(4).PaddingHorizontal(6)
                        .AlignCenter()
                        .Text(GetDocLabel(template))
                        .FontSize(11).Bold().FontColor("#1565C0");

                    right.Item()
                        .AlignRight().PaddingTop(1)
                        .Text("[ " + copyLabel + " ]")
                        .FontSize(6.5f).FontColor("#888888");

                    // An empty 3-point spacer separates the copy label from the first meta box.
                    right.Item().Height(3);
                    // The ?? fallback catches only null, so an empty InvoiceNumber passes through
                    // and renders blank.
                    DualMBox(right, "Invoice No.", inv.InvoiceNumber ?? "---");
                    // In the custom format "dd/MM/yyyy", the slash is the current culture's date
                    // separator; day and month are always two digits.
                    DualMBox(right, "Date", inv.InvoiceDate.ToString("dd/MM/yyyy"));
                    // The Due Date box appears only when DueDate has a value, so there are four or
                    // five meta boxes.
                    if (inv.DueDate.HasValue)
                        DualMBox(right, "Due Date", inv.DueDate.Value.ToString("dd/MM/yyyy"));
                    // Falls back from the invoice's place of supply to the company's state, and
                    // then to "---" when both are null.
                    DualMBox(right, "Place of Supply", inv.PlaceOfSupply ?? co.State ?? "---");
                    DualMBox(right, "Supply Type",
                        inv.IsInterState ? "Inter-State (IGST)" : "Intra-State");
                });
            });

            // BILL TO / BILLING ADDRESS
            col.Item()
               .Background("#F0F5FF")
               .BorderTop(0.5f).BorderBottom(0.5f)
               .BorderColor("#C8D6F0")
               .PaddingHorizontal(8).PaddingVertical(4)
               .Row(pr =>
            {
                // Two equal-weight columns split the band, and the 1-point coloured ConstantItem
                // between them draws a vertical divider.
                pr.RelativeItem(1).PaddingRight(6).Column(bt =>
                {
                    bt.Item().Text("Issued To").FontSize(6.5f).Bold()
                      .FontColor("#555555");
                    // With no customer attached, both panels show only their headings.
                    if (inv.Customer is not null)
                    {
                        bt.Item().Text(inv.Customer.Name).FontSize(9).Bold();
                        if (!string.IsNullOrEmpty(inv.Customer.GSTIN))
                            bt.Item().Text("GSTIN: " + inv.Customer.GSTIN).FontSize(7);
                        if (!string.IsNullOrEmpty(inv.Customer.Phone))
                            bt.Item().Text("Ph: " + inv.Customer.Phone).FontSize(7);
                    }
                });
                pr.ConstantItem(1).Background("#C0CEDE");
                pr.RelativeItem(1).PaddingLeft(6).Column(ba =>
                {
                    ba.Item().Text("Billing Address").FontSize(6.5f).Bold()
                      .FontColor("#555555");
                    if (inv.Customer is not null)
                    {
                        ba.Item().Text(inv.Customer.Name).FontSize(8).Bold();
                        if (!string.IsNullOrEmpty(inv.Customer.AddressLine1))
                            ba.Item().Text(inv.Customer.AddressLine1).FontSize(7);
                        if (!string.IsNullOrEmpty(inv.Customer.City))
                            ba.Item().Text(
                                $"{inv.Customer.City}, {inv.Customer.State} - {inv.Customer.PinCode}")
                            .FontSize(7);
                    }
                });
            });

            // ITEMS TABLE
            col.Item().PaddingHorizontal(4).Table(table =>
            {
                // The GST layout has eight columns and the plain layout six. In each branch, the
                // header cell count and the per-item DualTD count must equal the column count,
                // because QuestPDF places unpositioned cells in order and wraps to a new row after
                // the last column.
                if (gst)
                {
                    // These fixed widths total 302 points, and Description gets the rest of the
                    // available width, so widening any fixed column narrows the description.
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(20);   // S.No
                        cd.RelativeColumn();     // Description
                        cd.ConstantColumn(44);   // HSN
                        cd.ConstantColumn(40);   // Qty
                        cd.ConstantColumn(55);   // Rate
                        cd.ConstantColumn(55);   // Taxable
                        cd.ConstantColumn(30);   // Tax%
                        cd.ConstantColumn(58);   // Amount
                    });
                    // Header content repeats at the top of each page the table spans; the local
                    // helper appends one blue cell with white bold 7-point text, centred both
                    // ways.
                    table.Header(h =>
                    {
                        void HeaderCell(string t, bool r = false) =>
                            h.Cell().Border(1).BorderColor("#AAAAAA").Background("#1565C0")
                             .PaddingVertical(3).PaddingHorizontal(4)
                             .AlignCenter().AlignMiddle()
                             .Text(t).FontSize(7).Bold().FontColor("#FFFFFF");
                        HeaderCell("S.No"); HeaderCell("Item Description"); HeaderCell("HSN");
                        HeaderCell("Qty/Unit", true); HeaderCell("Rate (Rs)", true);
                        HeaderCell("Taxable (Rs)", true); HeaderCell("Tax%", true); HeaderCell("Amount (Rs)", true);
                    });
                    if (inv.Items is not null)
                    {
                        // The serial number is 1-based and follows the enumeration order of Items.
                        int i = 0;
                        foreach (var item in inv.Items)
                        {
                            i++;
                            DualTD(table, i.ToString());
                            DualTD(table, item.ProductName ?? "");
                            DualTD(table, item.HSNCode ?? "");
                            // N2 gives two decimals with the current culture's grouping; for
                            // example, quantity 2.5 with unit "Kg" renders "2.50 Kg".
                            DualTD(table, $"{item.Quantity:N2} {item.Unit}", right: true);
                            DualTD(table, item.Rate.ToString("N2"), right: true);
                            DualTD(table, item.TaxableAmount.ToString("N2"), right: true);
                            // GSTRate is printed with default formatting followed by a percent
                            // sign, so 18 gives "18%".
                            DualTD(table, $"{item.GSTRate}%", right: true);
                            DualTD(table, item.TotalAmount.ToString("N2"), right: true, bold: true);
                        }
                    }
                }
                else
                {
                    // The non-GST table drops Taxable and Tax%. Its fixed widths total 250 points,
                    // leaving the description 52 points wider than in the GST layout.
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(20);
                        cd.RelativeColumn();
                        cd.ConstantColumn(44);
                        cd.ConstantColumn(50);
                        cd.ConstantColumn(68);
                        cd.ConstantColumn(68);
                    });
                    // Built the same way as the GST header but with a grey fill and dark text; the
                    // six cells match the six columns above.
                    table.Header(h =>
                    {
                        void HeaderCell(string t, bool r = false) =>
                            h.Cell().Border(1).BorderColor("#AAAAAA").Background("#BBBBBB")
                             .PaddingVertical(3).PaddingHorizontal(4)
                             .AlignCenter().AlignMiddle()
                             .Text(t).FontSize(7).Bold().FontColor("#222222");
                        HeaderCell("S.No"); HeaderCell("Item Description"); HeaderCell("HSN");
                        HeaderCell("Qty/Unit", true); HeaderCell("Rate (Rs)", true); HeaderCell("Amount (Rs)", true);
                    });
                    if (inv.Items is not null)
                    {
                        int i = 0;
                        foreach (var item in inv.Items)
                        {
                            i++;
                            DualTD(table, i.ToString());
                            DualTD(table, item.ProductName ?? "");
                            DualTD(table, item.HSNCode ?? "");
                            DualTD(table, $"{item.Quantity:N2} {item.Unit}", right: true);
                            DualTD(table, item.Rate.ToString("N2"), right: true);
                            DualTD(table, item.TotalAmount.ToString("N2"), right: true, bold: true);
                        }
                    }
                }
            });

            // BOTTOM: words on left, totals on right
            col.Item().PaddingHorizontal(8).PaddingTop(5).PaddingBottom(4)
               .Row(row =>
            {
                row.RelativeItem(1).Column(left =>
                {
                    // The grand total is spelled out by NumberToWords.ConvertToIndianWords. The
                    // same GrandTotal feeds the TOTAL band, so the words and the figure always
                    // come from one value.
                    left.Item()
                        .Text(NumberToWords.ConvertToIndianWords(inv.GrandTotal))
                        .FontSize(7.5f).Bold().Italic();
                    left.Item()
                        .PaddingTop(3)
                        .Text("Thanks for your Business!")
                        .FontSize(7).FontColor("#555555");
                    // Status, paid and due amounts are shown only when PaymentStatus is non-empty;
                    // otherwise AmountPaid and BalanceDue are not printed at all.
                    if (!string.IsNullOrEmpty(inv.PaymentStatus))
                    {
                        left.Item().PaddingTop(2).Text(t =>
                        {
                            t.Span("Status: ").FontSize(7).Bold();
                            t.Span(inv.PaymentStatus).FontSize(7);
                        });
                        left.Item().Text(t =>
                        {
                            t.Span("Paid: Rs.").FontSize(7).Bold();
                            t.Span(inv.AmountPaid.ToString("N2")).FontSize(7);
                            t.Span("   Due: Rs.").FontSize(7).Bold();
                            t.Span(inv.BalanceDue.ToString("N2")).FontSize(7);
                        });
                    }
                    if (!string.IsNullOrEmpty(inv.Notes))
                        left.Item().PaddingTop(2).Text(t =>
                        {
                            t.Span("Notes: ").FontSize(7).Bold();
                            t.Span(inv.Notes).FontSize(7);
                        });
                });

                // A fixed 8-point gap separates the words column from the totals box.
                row.ConstantItem(8);

                // The 188-point totals box lists Sub Total, then the optional rows, and ends with
                // the filled TOTAL band. Each DualSR call gets a label and an already formatted
                // amount.
                row.ConstantItem(188)
                   .Border(0.75f).BorderColor("#AAAAAA")
                   .Column(t =>
                   {
                       DualSR(t, "Sub Total", inv.SubTotal.ToString("N2"));
                       // Discount appears only when positive, with "- " prefixed to the formatted
                       // amount; for example, 150 gives "- 150.00".
                       if (inv.DiscountAmount > 0)
                           DualSR(t, "Discount (-)",
                               $"- {inv.DiscountAmount:N2}");
                       if (gst)
                       {
                           // Intra-state supply shows CGST and SGST rows, while inter-state shows
                           // a single IGST row, matching the Supply Type box in the header. Cess
                           // is added only when positive. None of these rows appear when the
                           // template turns GST off.
                           if (!inv.IsInterState)
                           {
                               DualSR(t, "CGST", inv.TotalCGST.ToString("N2"));
                               DualSR(t, "SGST", inv.TotalSGST.ToString("N2"));
                           }
                           else
                               DualSR(t, "IGST", inv.TotalIGST.ToString("N2"));
                           if (inv.TotalCess > 0)
                               DualSR(t, "Cess", inv.TotalCess.ToString("N2"));
                       }
                       // Round Off appears for any non-zero value, including negatives, and N2
                       // keeps the sign, so -0.4 gives "-0.40".
                       if (inv.RoundOff != 0)
                           DualSR(t, "Round Off", inv.RoundOff.ToString("N2"));
                       t.Item().Background("#1565C0")
                        .PaddingVertical(5).PaddingHorizontal(6)
                        .Row(r =>
                        {
                            r.RelativeItem().Text("TOTAL")
                              .FontSize(9).Bold().FontColor("#FFFFFF");
                            // The 88-point amount slot is right-aligned; 12345.6 under a
                            // comma-grouping culture renders "Rs. 12,345.60".
                            r.ConstantItem(88).AlignRight()
                              .Text($"Rs. {inv.GrandTotal:N2}")
                              .FontSize(9.5f).Bold().FontColor("#FFFFFF");
                        });
                   });
            });

            // FOOTER
            col.Item()
               .BorderTop(0.5f).BorderColor("#CCCCCC")
               .PaddingHorizontal(8).PaddingTop(6).PaddingBottom(5)
               .Row(row =>
            {
                row.RelativeItem().Column(bank =>
                {
                    // The bank heading appears if either the bank name or the account number is
                    // set. The account number itself is printed only within the bank name line,
                    // and the branch only within the IFSC line.
                    if (!string.IsNullOrEmpty(co.BankName) || !string.IsNullOrEmpty(co.AccountNumber))
                    {
                        bank.Item().Text("Bank Details:").FontSize(6.5f).Bold()
                            .FontColor("#555555");
                        if (!string.IsNullOrEmpty(co.BankName))
                            bank.Item().Text(co.BankName + "  |  A/C: " + co.AccountNumber)
                                .FontSize(7);
                        if (!string.IsNullOrEmpty(co.IFSC))
                            bank.Item().Text(
                                "IFSC: " + co.IFSC + "  |  Branch: " + co.BranchName)
                                .FontSize(7);
                    }
                    // Terms are printed as one 6.5-point block below the bank details when both
                    // exist.
                    if (!string.IsNullOrEmpty(co.TermsAndConditions))
                    {
                        bank.Item().PaddingTop(3)
                            .Text("Terms:").FontSize(6.5f).Bold().FontColor("#555555");
                        bank.Item().Text(co.TermsAndConditions)
                            .FontSize(6.5f).FontColor("#666666");
                    }
                });

                // This fixed 145-point signature column sits on the right. The signature image is
                // capped at 30 points high and appears only when its byte array is non-empty.
                row.ConstantItem(145)
                   .AlignRight()
                   .Column(sig =>
                   {
                       if (co.SignatureImage is { Length: > 0 })
                           sig.Item().MaxHeight(30).AlignRight().Image(co.SignatureImage)
                              .FitArea();
                       // This item's top border forms the signature line, which is drawn whether
                       // or not an image is present.
                       sig.Item().BorderTop(0.5f).BorderColor("#999999")
                          .PaddingTop(2).AlignCenter()
                          .Text("Authorised Signatory")
                          .FontSize(6.5f).Italic();
                       // Closes the block with "For" followed by the company name.
                       sig.Item().AlignCenter()
                          .Text("For " + co.CompanyName).FontSize(7).Bold();
                   });
            });
        });
    }
}
