/*
 * Renders one half-page copy of a sales invoice into a QuestPDF container. The copy is a single
 * bordered column with these sections from top to bottom: a header with the logo, company details
 * and invoice boxes; a GSTIN/PAN bar; the bill-to block; the item table; a row with the amount in
 * words, the terms and the summary and signature area; an optional bank bar; and a thank-you
 * footer. The template string is used twice: ShowGST decides whether tax columns and the Total Tax
 * row appear, and GetDocLabel supplies the title. The invoice's inter-state flag then picks
 * between IGST and CGST/SGST columns. The caller's copyLabel is printed under the title and is the
 * only text that does not come from the invoice, the company or the template.
 */
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Models;
using IxsaRio.Core.Helpers;

namespace IxsaRio.App.Services;

public static partial class InvoicePdfGenerator
{
    // ── Half-page layout: one copy of the invoice ────────────────────────────
    private static void HalfPageHalf(IContainer c, SalesInvoice inv, Company co,
        string copyLabel, string template)
    {
        // The gst flag drives both the table layout and the Total Tax row in the summary box. The
        // igst flag matters only when gst is true, so an inter-state invoice on a non-GST template
        // still gets the plain six-column table.
        bool gst  = ShowGST(template);
        bool igst = inv.IsInterState;

        // Every section below is an item of this one column, stacked inside a single 1-point grey
        // border, so the whole copy reads as one framed block. The bank bar is the only section
        // that can be left out entirely.
        c.Border(1).BorderColor("#666666").Column(col =>
        {
            // ══ HEADER: [Logo | Company Info | Invoice No] ══════════════════
            col.Item().PaddingHorizontal(8).PaddingTop(7).PaddingBottom(5).Row(r =>
            {
                // Logo
                r.ConstantItem(52).AlignMiddle().PaddingRight(8)
                 .Column(logo =>
                 {
                     // The logo bytes are used only when present and non-empty, fitted into at
                     // most 46x46 points. Otherwise a 42x42 bordered placeholder shows the first
                     // character of the company name, or "Y" when the name is an empty string.
                     if (co.Logo != null && co.Logo.Length > 0)
                         logo.Item().MaxHeight(46).MaxWidth(46)
                             .Image(co.Logo).FitArea();
                     else
                         logo.Item().Width(42).Height(42).Border(1).BorderColor("#CCCCCC")
                             .AlignCenter().AlignMiddle()
                             .Text(co.CompanyName.Length > 0 ? co.CompanyName[0].ToString() : "Y")
                             .FontSize(18).Bold().FontColor("#555555");
                 });

                // Company name + details
                r.RelativeItem().Column(left =>
                {
                    // The company name is the only header line printed unconditionally; every
                    // detail line below it is skipped when its value is empty.
                    left.Item().Text(co.CompanyName).FontSize(13).Bold();
                    // Builds up to three address lines and prints only the non-empty ones. The
                    // city line becomes null when City is empty, so State and PinCode never appear
                    // without a city; with City "Pune", State "Maharashtra" and PinCode "411001"
                    // it reads "Pune, Maharashtra - 411001".
                    foreach (var ln in new[]
                    {
                        co.AddressLine1, co.AddressLine2,
                        string.IsNullOrEmpty(co.City) ? null :
                            $"{co.City}, {co.State} - {co.PinCode}"
                    })
                        if (!string.IsNullOrEmpty(ln))
                            left.Item().Text(ln).FontSize(7.5f);
                    if (!string.IsNullOrEmpty(co.Phone))
                        left.Item().Text("Phone   " + co.Phone).FontSize(7.5f);
                    // The company GSTIN appears here only when set, while the grey bar below
                    // always prints a GSTIN label.
                    if (!string.IsNullOrEmpty(co.GSTIN))
                        left.Item().PaddingTop(3).Text("GSTIN :- " + co.GSTIN).FontSize(7.5f);
                });

                // Invoice No box
                r.ConstantItem(185).Column(right =>
                {
                    // The fixed 185-point right column stacks the title from
                    // GetDocLabel(template), the copy label, a 4-point spacer and then label/value
                    // boxes drawn by HPMBox.
                    right.Item()
                         .Border(1.5f).BorderColor("#333333")
                         .PaddingVertical(4).PaddingHorizontal(6)
                         .AlignCenter()
                         .Text(GetDocLabel(template)).FontSize(12).Bold();
                    right.Item().PaddingTop(2).AlignRight()
                         .Text(copyLabel).FontSize(7).Italic().FontColor("#888888");
                    right.Item().Height(4);
                    // A null invoice number prints as "---". Dates use the dd-MMM-yyyy pattern, so
                    // the month abbreviation comes from the current culture.
                    HPMBox(right, "Invoice No.",  inv.InvoiceNumber ?? "---");
                    HPMBox(right, "Invoice Date", inv.InvoiceDate.ToString("dd-MMM-yyyy"));
                    // The due date, e-way bill number and notes each add a box only when present,
                    // so the header height grows with the number of optional fields that are
                    // filled.
                    if (inv.DueDate.HasValue)
                        HPMBox(right,  "Due Date",  inv.DueDate.Value.ToString("dd-MMM-yyyy"));
                    if (!string.IsNullOrEmpty(inv.EWayBillNumber))
                        HPMBox(right, "E-Way Bill No.", inv.EWayBillNumber);
                    if (!string.IsNullOrEmpty(inv.Notes))
                        HPMBox(right, "Notes", inv.Notes);
                });
            });

            // ══ GSTIN BAR ════════════════════════════════════════════════════
            col.Item()
               .Background("#F0F0F0")
               .BorderTop(0.5f).BorderBottom(0.5f).BorderColor("#AAAAAA")
               .PaddingHorizontal(8).PaddingVertical(4)
               .Row(gs =>
               {
                   // Unlike the header, this bar always shows the GSTIN label, and prints "---"
                   // when the company GSTIN is null.
                   gs.AutoItem().Text("GSTIN : ").FontSize(8.5f).Bold();
                   gs.AutoItem().Text(co.GSTIN ?? "---").FontSize(8.5f).Bold();
                   // This empty relative item absorbs the spare width, which pushes the PAN pair
                   // to the right edge; the PAN appears only when non-empty.
                   gs.RelativeItem();
                   if (!string.IsNullOrEmpty(co.PAN))
                   {
                       gs.AutoItem().Text("PAN : ").FontSize(8f).Bold().FontColor("#444444");
                       gs.AutoItem().Text(co.PAN).FontSize(8f).Bold();
                   }
               });

            // ══ BILL TO ════════════════════════════════════════════════════════
            col.Item().PaddingHorizontal(8).PaddingVertical(5).Row(cp =>
            {
                // The bill-to row holds a single relative item, so the customer block spans the
                // full width.
                cp.RelativeItem().Column(bt =>
                {
                    // The "M/S" heading always prints. When inv.Customer is null, nothing follows
                    // it.
                    bt.Item().Text("M/S").FontSize(7.5f).Bold().FontColor("#555555");
                    if (inv.Customer != null)
                    {
                        bt.Item().PaddingTop(2).Text(inv.Customer.Name).FontSize(9.5f).Bold();
                        if (!string.IsNullOrEmpty(inv.Customer.AddressLine1))
                            bt.Item().Text("Address  " + inv.Customer.AddressLine1).FontSize(7.5f);
                        if (!string.IsNullOrEmpty(inv.Customer.AddressLine2))
                            bt.Item().Text(inv.Customer.AddressLine2).FontSize(7.5f);
                        // This line is gated on City alone; State and PinCode are inserted as
                        // stored.
                        if (!string.IsNullOrEmpty(inv.Customer.City))
                            bt.Item().Text($"{inv.Customer.City}, {inv.Customer.State} - {inv.Customer.PinCode}")
                              .FontSize(7.5f);
                        if (!string.IsNullOrEmpty(inv.Customer.Phone))
                            bt.Item().Text("Phone  " + inv.Customer.Phone).FontSize(7.5f);
                        if (!string.IsNullOrEmpty(inv.Customer.GSTIN))
                            bt.Item().Text("GSTIN  " + inv.Customer.GSTIN).FontSize(7.5f).Bold();
                        // Place of Supply repeats the customer's State and is shown whenever State
                        // is non-empty, even if City is empty.
                        if (!string.IsNullOrEmpty(inv.Customer.State))
                            bt.Item().Text("Place of Supply  " + inv.Customer.State).FontSize(7.5f);
                    }
                });
            });

            // ══ ITEM TABLE ════════════════════════════════════════════════════════
            col.Item().PaddingHorizontal(4).Table(table =>
            {
                // Chooses one of three layouts: nine columns for inter-state GST, eleven for GST
                // split into CGST and SGST, and six without tax. A QuestPDF table places cells
                // left to right and wraps at the column count, so within each branch the header,
                // every item row and the totals row must supply exactly as many cells as columns
                // are defined.
                if (gst && igst)
                {
                    // Only the product column is relative (weight 3). The eight constant columns
                    // take 22+44+40+50+55+32+50+55 = 348 points, and the product name gets
                    // whatever width remains.
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(22);   // Sr.No
                        cd.RelativeColumn(3);    // Product
                        cd.ConstantColumn(44);   // HSN
                        cd.ConstantColumn(40);   // Qty
                        cd.ConstantColumn(50);   // Rate
                        cd.ConstantColumn(55);   // Taxable
                        cd.ConstantColumn(32);   // IGST %
                        cd.ConstantColumn(50);   // IGST Amt
                        cd.ConstantColumn(55);   // Total
                    });
                    table.Header(h =>
                    {
                        // This local helper adds one grey header cell. When both flags are set,
                        // centering wins over right alignment, and with neither the text stays
                        // left-aligned.
                        void hc(string t, bool right = false, bool center = false)
                        {
                            var cell = h.Cell().Background("#DCDCDC").Border(0.5f)
                                .BorderColor("#888888").Padding(2);
                            var txt = cell.Text(t).FontSize(7).Bold();
                            if (center) txt.AlignCenter(); else if (right) txt.AlignRight();
                        }
                        // The "\n" in these labels splits them onto two lines so they fit the
                        // narrow constant columns.
                        hc("Sr.\nNo.", false, true);
                        hc("Name of Product / Service");
                        hc("HSN /\nSAC", false, true);
                        hc("Qty", true);
                        hc("Rate", true);
                        hc("Taxable\nValue", true);
                        hc("IGST\n%",   true);
                        hc("IGST\nAmount", true);
                        hc("Total", true);
                    });
                    // A null Items list produces no item rows, but the totals row below is still
                    // drawn.
                    if (inv.Items != null)
                    {
                        // sno is a running serial number starting at 1, taken from the loop order
                        // of inv.Items.
                        int sno = 0;
                        foreach (var item in inv.Items)
                        {
                            sno++;
                            HPTD(table, sno.ToString(),              false, true);
                            HPTD(table, item.ProductName ?? "");
                            HPTD(table, item.HSNCode ?? "",          false, true);
                            // Quantity is formatted with N0, so it shows no decimal places,
                            // followed by the unit text.
                            HPTD(table, $"{item.Quantity:N0} {item.Unit}", true);
                            HPTD(table, $"{item.Rate:N2}",           true);
                            HPTD(table, $"{item.TaxableAmount:N2}",  true);
                            HPTD(table, $"{item.GSTRate:0.##}",       true);
                            // The IGST amount is computed here from the item's taxable amount and
                            // full GST rate, not read from a stored field. For a taxable value of
                            // 1,000.00 at rate 18, this gives 1,000 × 0.18 = 180.00.
                            var igstAmt = item.TaxableAmount * (item.GSTRate / 100);
                            HPTD(table, $"{igstAmt:N2}",             true);
                            HPTD(table, $"{item.TotalAmount:N2}",    true, false, true);
                        }
                    }
                    // The totals row fills the nine columns in order: blank serial, "Total", blank
                    // HSN, quantity sum, blank rate, subtotal, blank IGST %, IGST sum and the
                    // final amount.
                    HPTD(table, "", false); HPTD(table, "Total", false, false, true);
                    HPTD(table, "", false);
                    // The null-conditional makes the whole Sum/ToString chain yield null when
                    // Items is null, and "0" is printed in that case.
                    HPTD(table, inv.Items?.Sum(x => x.Quantity).ToString("N0") ?? "0",
                         true, false, true);
                    HPTD(table, "", false);
                    HPTD(table, $"{inv.SubTotal:N2}",  true, false, true);
                    HPTD(table, "", false);
                    HPTD(table, $"{inv.TotalIGST:N2}", true, false, true);
                    // The last cell shows SubTotal plus TotalIGST, or "0.00" when SubTotal is
                    // zero; for example, 1,000.00 + 180.00 prints 1,180.00.
                    HPTD(table, inv.SubTotal == 0 ? "0.00" : (inv.SubTotal + inv.TotalIGST).ToString("N2"),
                         true, false, true);
                }
                else if (gst)
                {
                    // The ten constant columns take 412 points, leaving the product column less
                    // width than in the IGST layout.
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(22);    // Sr.No
                        cd.RelativeColumn(3);     // Product name
                        cd.ConstantColumn(44);    // HSN
                        cd.ConstantColumn(40);    // Qty
                        cd.ConstantColumn(50);    // Rate
                        cd.ConstantColumn(52);    // Taxable
                        cd.ConstantColumn(30);    // CGST%
                        cd.ConstantColumn(48);    // CGST Amt
                        cd.ConstantColumn(30);    // SGST%
                        cd.ConstantColumn(48);    // SGST Amt
                        cd.ConstantColumn(48);    // Total
                    });
                    table.Header(h =>
                    {
                        void hc(string t, bool right = false, bool center = false)
                        {
                            var cell = h.Cell().Background("#DCDCDC").Border(0.5f)
                                .BorderColor("#888888").Padding(2);
                            var txt = cell.Text(t).FontSize(7).Bold();
                            if (center) txt.AlignCenter(); else if (right) txt.AlignRight();
                        }
                        hc("Sr.No", false, true); hc("Product / Service"); hc("HSN", false, true);
                        hc("Qty", true); hc("Rate", true); hc("Taxable", true);
                        hc("CGST%", true); hc("CGST Amt", true);
                        hc("SGST%", true); hc("SGST Amt", true); hc("Total", true);
                    });
                    if (inv.Items != null)
                    {
                        int sno = 0;
                        foreach (var item in inv.Items)
                        {
                            sno++;
                            // 50-50 split for CGST/SGST display
                            var halfRate = item.GSTRate / 2;
                            // The rate is halved and the same amount fills both the CGST and SGST
                            // columns. At rate 18 on 1,000.00, each side shows 9 and 90.00.
                            var cgstAmt = item.TaxableAmount * (halfRate / 100);
                            HPTD(table, sno.ToString(),               false, true);
                            HPTD(table, item.ProductName ?? "");
                            HPTD(table, item.HSNCode ?? "",            false, true);
                            HPTD(table, $"{item.Quantity:N0} {item.Unit}", true);
                            HPTD(table, $"{item.Rate:N2}",             true);
                            HPTD(table, $"{item.TaxableAmount:N2}",    true);
                            HPTD(table, $"{halfRate:0.##}",           true);
                            HPTD(table, $"{cgstAmt:N2}",              true);
                            HPTD(table, $"{halfRate:0.##}",           true);
                            HPTD(table, $"{cgstAmt:N2}",              true);
                            HPTD(table, $"{item.TotalAmount:N2}",     true, false, true);
                        }
                    }
                    // This footer row fills all eleven columns in order: blank, label, three blanks
                    // (HSN, Qty, Rate), taxable sum, blank, CGST sum, blank, SGST sum, grand total.
                    // Changing the column set means recounting these cells.
                    HPTD(table, "", false); HPTD(table, "Total", false, false, true);
                    HPTD(table, "", false); HPTD(table, "", false); HPTD(table, "", false);
                    HPTD(table, $"{inv.SubTotal:N2}",  true, false, true);
                    HPTD(table, "", false);
                    HPTD(table, $"{inv.TotalCGST:N2}", true, false, true);
                    HPTD(table, "", false);
                    HPTD(table, $"{inv.TotalSGST:N2}", true, false, true);
                    // This layout's last totals cell shows inv.GrandTotal directly rather than
                    // adding the tax totals to SubTotal.
                    HPTD(table, $"{inv.GrandTotal:N2}", true, false, true);
                }
                else
                {
                    // The non-GST layout has six columns and no totals row; its totals appear only
                    // in the summary box below.
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(22);   // Sr.No
                        cd.RelativeColumn(3);    // Product
                        cd.ConstantColumn(44);   // HSN
                        cd.ConstantColumn(40);   // Qty
                        cd.ConstantColumn(60);   // Rate
                        cd.ConstantColumn(60);   // Total
                    });
                    table.Header(h =>
                    {
                        // This header helper has no centering option, so the serial and HSN
                        // headers stay left-aligned.
                        void hc(string t, bool right = false)
                        {
                            var cell = h.Cell().Background("#DCDCDC").Border(0.5f)
                                .BorderColor("#888888").Padding(2);
                            var txt = cell.Text(t).FontSize(7).Bold();
                            if (right) txt.AlignRight();
                        }
                        hc("Sr.No"); hc("Product / Service"); hc("HSN");
                        hc("Qty", true); hc("Rate", true); hc("Total", true);
                    });
                    if (inv.Items != null)
                    {
                        int sno = 0;
                        foreach (var item in inv.Items)
                        {
                            sno++;
                            // The serial and HSN cells pass only one flag here, matching the
                            // left-aligned headers of this layout.
                            HPTD(table, sno.ToString(),             false);
                            HPTD(table, item.ProductName ?? "");
                            HPTD(table, item.HSNCode ?? "",          false);
                            HPTD(table, $"{item.Quantity:N0} {item.Unit}", true);
                            HPTD(table, $"{item.Rate:N2}",           true);
                            HPTD(table, $"{item.TotalAmount:N2}",    true, false, true);
                        }
                    }
                }
            });

            // ══ BOTTOM: T&C | Summary box | Signature ════════════════════════
            col.Item()
               .BorderTop(0.5f).BorderColor("#888888")
               .PaddingHorizontal(8).PaddingTop(6).PaddingBottom(6)
               .Row(row =>
               {
                   // T&C
                   row.RelativeItem().Column(left =>
                   {
                       // The amount in words comes from GrandTotal through
                       // NumberToWords.ConvertToIndianWords, converted to upper case and followed
                       // by " ONLY".
                       left.Item().Text("Total in words : ").FontSize(7.5f).Bold();
                       left.Item().PaddingTop(2)
                           .Text(NumberToWords.ConvertToIndianWords(inv.GrandTotal).ToUpper() + " ONLY")
                           .FontSize(8).Bold().Italic();
                       // Both branches print the same heading; only the body changes, using the
                       // company's own terms when set and fixed default wording otherwise.
                       if (!string.IsNullOrEmpty(co.TermsAndConditions))
                       {
                           left.Item().PaddingTop(6).Text("Terms and Conditions :").FontSize(7.5f).Bold();
                           left.Item().Text(co.TermsAndConditions).FontSize(7).FontColor("#555555");
                       }
                       else
                       {
                           left.Item().PaddingTop(6).Text("Terms and Conditions :").FontSize(7.5f).Bold();
                           left.Item().Text("Subject to jurisdiction. Our Responsibility Ceases as soon as goods leaves our Premises. Goods once sold will not be taken back. Delivery Ex-Premises.").FontSize(7).FontColor("#555555");
                       }
                       // The customer signature caption sits at the foot of the left column under
                       // a light rule, 10 points below the terms.
                       left.Item().PaddingTop(10)
                           .BorderTop(0.5f).BorderColor("#CCCCCC")
                           .PaddingTop(4).AlignCenter()
                           .Text("Customer Signature").FontSize(7.5f).Bold();
                   });

                   // This fixed 10-point gap separates the flexible left column from the 190-point
                   // summary column.
                   row.ConstantItem(10);

                   // Summary box
                   row.ConstantItem(190).Column(t =>
                   {
                       // Taxable Amount always shows SubTotal. The discount row appears only for a
                       // positive DiscountAmount, and the round-off row for any non-zero value of
                       // either sign.
                       HPSum(t, "Taxable Amount", inv.SubTotal.ToString("N2"));
                       if (inv.DiscountAmount > 0)
                           HPSum(t, "Discount (-)", $"- {inv.DiscountAmount:N2}");
                       if (gst)
                       {
                           // Total Tax adds all four tax totals, including cess, so its figure
                           // does not depend on which table layout was drawn. It is shown only on
                           // GST templates.
                           var totalTax = inv.TotalCGST + inv.TotalSGST + inv.TotalIGST + inv.TotalCess;
                           HPSum(t, "Total Tax", totalTax.ToString("N2"));
                       }
                       if (inv.RoundOff != 0)
                           HPSum(t, "Round Off", inv.RoundOff.ToString("N2"));
                       // The dark bar shows GrandTotal with a rupee sign in a fixed 80-point
                       // right-aligned cell, in white text so it stands out against the
                       // background.
                       t.Item()
                        .Background("#1A1A1A").Border(0.5f).BorderColor("#333333")
                        .PaddingVertical(5).PaddingHorizontal(6)
                        .Row(r =>
                        {
                            r.RelativeItem()
                             .Text("Total Amount After Tax").FontSize(9).Bold()
                             .FontColor("#FFFFFF");
                            r.ConstantItem(80).AlignRight()
                             .Text($"₹{inv.GrandTotal:N2}").FontSize(10).Bold()
                             .FontColor("#FFFFFF");
                        });
                       // The "For <company name>" caption heads the signature area, matching the
                       // name printed in the header.
                       t.Item()
                        .Background("#E8E8E8").Border(0.5f).BorderColor("#999999")
                        .PaddingVertical(4).PaddingHorizontal(6)
                        .AlignCenter()
                        .Text("For " + co.CompanyName).FontSize(8).Bold();
                       // Signature image
                       t.Item().Height(28).Border(0.5f).BorderColor("#DDDDDD")
                        .Column(sig =>
                        {
                            // The fixed 28-point cell keeps the signature area the same height
                            // whether or not an image exists. The image is capped at 25 points and
                            // fitted inside.
                            if (co.SignatureImage != null && co.SignatureImage.Length > 0)
                            {
                                sig.Item().MaxHeight(25).AlignCenter()
                                   .Image(co.SignatureImage).FitArea();
                            }
                        });
                       t.Item().Border(0.5f).BorderColor("#DDDDDD")
                        .PaddingVertical(3)
                        .AlignCenter().Text("Authorised Signatory").FontSize(7).Italic();
                       // This note is printed on every copy, including when a signature image is
                       // shown.
                       t.Item().PaddingTop(5).AlignRight()
                        .Text("This is a computer generated invoice no signature required.")
                        .FontSize(6.5f).Italic().FontColor("#888888");
                   });
               });

            // ══ BANK BAR ════════════════════════════════════════════════════
            if (!string.IsNullOrEmpty(co.BankName) || !string.IsNullOrEmpty(co.AccountNumber))
            {
                // The bank bar appears when either the bank name or the account number is set. An
                // IFSC on its own does not trigger it, but it is printed inside the bar when
                // present.
                col.Item()
                    .BorderTop(0.5f).BorderColor("#CCCCCC")
                    .PaddingHorizontal(8).PaddingVertical(4)
                    .Row(bk =>
                    {
                        // Each auto item is sized to its text, so the leading spaces in labels and
                        // trailing spaces in values provide the gaps between the pairs.
                        bk.AutoItem().Text("Bank: ").FontSize(7.5f).Bold();
                        if (!string.IsNullOrEmpty(co.BankName))
                            bk.AutoItem().Text(co.BankName + "  ").FontSize(7.5f);
                        if (!string.IsNullOrEmpty(co.AccountNumber))
                        {
                            bk.AutoItem().Text(" A/c No.: ").FontSize(7.5f).Bold();
                            bk.AutoItem().Text(co.AccountNumber + "  ").FontSize(7.5f);
                        }
                        if (!string.IsNullOrEmpty(co.IFSC))
                        {
                            bk.AutoItem().Text(" IFSC: ").FontSize(7.5f).Bold();
                            bk.AutoItem().Text(co.IFSC).FontSize(7.5f);
                        }
                    });
            }

            // ══ FOOTER ═══════════════════════════════════════════════════════
            col.Item()
               .Background("#F7F7F7")
               .BorderTop(0.5f).BorderColor("#CCCCCC")
               .PaddingVertical(4)
               .AlignCenter()
               .Text("Thank you for shopping with us!")
               .FontSize(8).Bold().FontColor("#333333");
        });
    }
}
