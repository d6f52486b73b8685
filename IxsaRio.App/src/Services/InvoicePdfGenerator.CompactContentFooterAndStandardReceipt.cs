/*
 * Builds parts of invoice and receipt PDFs with QuestPDF: the item table and totals block of a
 * compact sales invoice, a footer with terms and a signature, and the top of a standard payment
 * receipt. CmpContent reads ShowGST(template) once and uses that flag both to choose the table
 * columns and to decide whether tax lines appear in the totals. StdReceipt draws the company and
 * receipt details itself, then calls ReceiptCustomer, ReceiptAmountBox and ReceiptNotesAndFooter
 * in order on the same column, so the sections appear in that order.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Models;
using IxsaRio.Core.Helpers;
using System;

namespace IxsaRio.App.Services;

public static partial class InvoicePdfGenerator
{
    /// <summary>
    /// The gst flag is read once so that the column set and the tax lines in the summary always
    /// agree for a given template.
    /// </summary>
    private static void CmpContent(IContainer c, SalesInvoice inv, string template)
    {
        bool gst = ShowGST(template);
        c.Column(col =>
        {
            col.Item().Table(table =>
            {
                if (gst)
                {
                    table.ColumnsDefinition(cd =>
                    {
                        // The GST layout has ten columns, and both the header and each row make
                        // exactly ten calls. QuestPDF fills cells left to right, so adding or
                        // removing a column needs matching header and cell calls, or every later
                        // cell shifts into the wrong column. Item Description is the only relative
                        // column and takes whatever width is left.
                        cd.ConstantColumn(24); cd.RelativeColumn(4); cd.ConstantColumn(48);
                        cd.ConstantColumn(42); cd.ConstantColumn(30); cd.ConstantColumn(60);
                        cd.ConstantColumn(52); cd.ConstantColumn(60); cd.ConstantColumn(36); cd.ConstantColumn(62);
                    });
                    table.Header(h =>
                    {
                        // When r is true the header is right-aligned to sit over numeric data.
                        // When r is false, Element returns the container unchanged.
                        void hd(string t, bool r = false) => h.Cell().Background("#1565C0").Padding(4).Element(e => r ? e.AlignRight() : e).Text(t).FontColor("#FFFFFF").FontSize(8).Bold();
                        hd("S.No"); hd("Item Description"); hd("HSN");
                        hd("Qty", true); hd("Unit"); hd("Rate (Rs)", true);
                        hd("Disc%", true); hd("Taxable (Rs)", true); hd("Tax%", true); hd("Amount (Rs)", true);
                    });
                    // The counter i starts at 1 and serves as both the serial number and the
                    // stripe colour: odd rows are white and even rows grey. A null Items list
                    // gives a table with only its header.
                    if (inv.Items != null) { int i = 0; foreach (var item in inv.Items) {
                        i++; string bg = i % 2 == 0 ? "#F5F5F5" : "#FFFFFF";
                        CmpTD(table, bg, i.ToString());
                        CmpTD(table, bg, item.ProductName ?? "");
                        CmpTD(table, bg, item.HSNCode ?? "");
                        CmpTD(table, bg, item.Quantity.ToString("N2"), true);
                        CmpTD(table, bg, item.Unit ?? "");
                        CmpTD(table, bg, item.Rate.ToString("N2"), true);
                        // A discount of zero or less prints as "-" instead of "0.0%".
                        CmpTD(table, bg, item.DiscountPercent > 0 ? item.DiscountPercent.ToString("N1") + "%" : "-", true);
                        CmpTD(table, bg, item.TaxableAmount.ToString("N2"), true);
                        // GSTRate is printed as it stands with a "%" suffix, not with the N2
                        // format used for the money columns.
                        CmpTD(table, bg, $"{item.GSTRate}%", true);
                        CmpTD(table, bg, item.TotalAmount.ToString("N2"), true, true);
                    }}
                }
                else
                {
                    table.ColumnsDefinition(cd =>
                    {
                        // The non-GST layout has seven columns, dropping Disc%, Taxable and Tax%.
                        // The row cells below must stay in step with these seven headers.
                        cd.ConstantColumn(26); cd.RelativeColumn(5); cd.ConstantColumn(52);
                        cd.ConstantColumn(48); cd.ConstantColumn(34); cd.ConstantColumn(72); cd.ConstantColumn(76);
                    });
                    table.Header(h =>
                    {
                        void hd(string t, bool r = false) => h.Cell().Background("#1565C0").Padding(4).Element(e => r ? e.AlignRight() : e).Text(t).FontColor("#FFFFFF").FontSize(8).Bold();
                        hd("S.No"); hd("Item Description"); hd("HSN");
                        hd("Qty", true); hd("Unit"); hd("Rate (Rs)", true); hd("Amount (Rs)", true);
                    });
                    if (inv.Items != null) { int i = 0; foreach (var item in inv.Items) {
                        i++; string bg = i % 2 == 0 ? "#F5F5F5" : "#FFFFFF";
                        CmpTD(table, bg, i.ToString());
                        CmpTD(table, bg, item.ProductName ?? "");
                        CmpTD(table, bg, item.HSNCode ?? "");
                        CmpTD(table, bg, item.Quantity.ToString("N2"), true);
                        CmpTD(table, bg, item.Unit ?? "");
                        CmpTD(table, bg, item.Rate.ToString("N2"), true);
                        CmpTD(table, bg, item.TotalAmount.ToString("N2"), true, true);
                    }}
                }
            });

            col.Item().Height(10);
            col.Item().Row(row =>
            {
                row.RelativeItem().Column(left =>
                {
                    // The amount in words uses GrandTotal, the same figure shown in the TOTAL bar,
                    // so the two always match.
                    left.Item().Text(NumberToWords.ConvertToIndianWords(inv.GrandTotal))
                        .FontSize(8.5f).Bold().Italic();
                    left.Item().PaddingTop(4).Text("Thanks for your Business!")
                        .FontSize(8).FontColor("#555555");
                    if (!string.IsNullOrEmpty(inv.Notes))
                        left.Item().PaddingTop(6).Text(t => { t.Span("Notes: ").FontSize(8).Bold(); t.Span(inv.Notes).FontSize(8); });
                    // The Paid and Due lines are shown only when PaymentStatus is non-empty. Both
                    // amounts print even when they are zero.
                    if (!string.IsNullOrEmpty(inv.PaymentStatus))
                    {
                        left.Item().PaddingTop(8).Text(t => { t.Span("Status: ").FontSize(8).Bold(); t.Span(inv.PaymentStatus).FontSize(8); });
                        left.Item().Text(t =>
                        {
                            t.Span("Paid: Rs.").FontSize(8).Bold();
                            t.Span(inv.AmountPaid.ToString("N2")).FontSize(8);
                            t.Span("  Due: Rs.").FontSize(8).Bold();
                            t.Span(inv.BalanceDue.ToString("N2")).FontSize(8);
                        });
                    }
                });
                // A 12-point gap separates the text column from the fixed 200-point summary.
                row.ConstantItem(12);
                row.ConstantItem(200).Column(t =>
                {
                    CmpSR(t, "Sub Total", inv.SubTotal.ToString("N2"));
                    // The discount line appears only for a positive DiscountAmount.
                    if (inv.DiscountAmount > 0)
                        CmpSR(t, "Discount (-)", $"- {inv.DiscountAmount:N2}");
                    if (gst)
                    {
                        // Intra-state invoices show CGST and SGST; inter-state invoices show IGST.
                        // None of these, nor Cess, appear when gst is false, even if the amounts
                        // are non-zero.
                        if (!inv.IsInterState) { CmpSR(t, "CGST", inv.TotalCGST.ToString("N2")); CmpSR(t, "SGST", inv.TotalSGST.ToString("N2")); }
                        else CmpSR(t, "IGST", inv.TotalIGST.ToString("N2"));
                        if (inv.TotalCess > 0) CmpSR(t, "Cess", inv.TotalCess.ToString("N2"));
                    }
                    // Round Off is shown for any non-zero value, so a negative adjustment prints
                    // with its minus sign.
                    if (inv.RoundOff != 0) CmpSR(t, "Round Off", inv.RoundOff.ToString("N2"));
                    t.Item().Background("#1A237E").PaddingVertical(7).PaddingHorizontal(5).Row(r =>
                    {
                        r.RelativeItem().Text("TOTAL").FontSize(10).Bold().FontColor("#FFFFFF");
                        // The 95-point cell holds the largest text in the summary. The left
                        // "TOTAL" label takes the remaining width.
                        r.ConstantItem(95).AlignRight().Text($"Rs. {inv.GrandTotal:N2}").FontSize(11).Bold().FontColor("#FFFFFF");
                    });
                });
            });
        });
    }

    /// <summary>
    /// Terms fill the flexible left side and the signature block takes a fixed 170 points on the
    /// right. A centred note sits below both.
    /// </summary>
    private static void SharedFooter(IContainer c, Company co)
    {
        c.Column(col =>
        {
            col.Item().BorderTop(1).BorderColor("#CCCCCC").PaddingTop(8).Row(row =>
            {
                row.RelativeItem().Column(tc =>
                {
                    // With no terms the left column stays empty but still takes its width, so the
                    // signature keeps its position.
                    if (!string.IsNullOrEmpty(co.TermsAndConditions))
                    {
                        tc.Item().Text("Terms & Conditions:").FontSize(7.5f).Bold();
                        tc.Item().PaddingTop(2).Text(co.TermsAndConditions).FontSize(7).FontColor("#555555");
                    }
                });
                row.ConstantItem(170).AlignRight().Column(sig =>
                {
                    // The signature image is drawn only when bytes are present. FitArea scales it
                    // to fit within the 45-point maximum height without cropping.
                    if (co.SignatureImage != null && co.SignatureImage.Length > 0)
                    {
                        sig.Item().MaxHeight(45).AlignRight().Image(co.SignatureImage).FitArea();
                    }
                    // The rule and the "Authorised Signatory" caption are always drawn, so a blank
                    // line remains when there is no signature image.
                    sig.Item().BorderTop(1).BorderColor("#999999")
                        .PaddingTop(3).AlignCenter()
                        .Text("Authorised Signatory").FontSize(7.5f).Italic();
                    sig.Item().AlignCenter().Text($"For {co.CompanyName}").FontSize(7.5f).Bold();
                });
            });
            col.Item().PaddingTop(8).AlignCenter().Text("This is a computer-generated document. No manual signature required.")
                .FontSize(7).FontColor("#888888").Italic();
        });
    }

    private static void StdReceipt(IContainer c, PaymentIn p, Company co)
    {
        c.Column(col =>
        {
            col.Item().Row(r =>
            {
                r.RelativeItem().Column(left =>
                {
                    if (co.Logo != null && co.Logo.Length > 0)
                    {
                        // The logo is capped at 50 by 130 points and scaled to fit. It is skipped
                        // when the byte array is null or empty.
                        left.Item().MaxHeight(50).MaxWidth(130).Image(co.Logo).FitArea();
                    }
                    left.Item().Text(co.CompanyName).FontSize(15).Bold();
                    if (!string.IsNullOrEmpty(co.AddressLine1)) left.Item().Text(co.AddressLine1).FontSize(8);
                    if (!string.IsNullOrEmpty(co.AddressLine2)) left.Item().Text(co.AddressLine2).FontSize(8);
                    // Only City is checked. State and PinCode are inserted even when empty,
                    // leaving a bare comma and dash around them.
                    if (!string.IsNullOrEmpty(co.City)) left.Item().Text($"{co.City}, {co.State} - {co.PinCode}").FontSize(8);
                    if (!string.IsNullOrEmpty(co.GSTIN)) left.Item().PaddingTop(3).Text("GSTIN: " + co.GSTIN).FontSize(8).Bold();
                    if (!string.IsNullOrEmpty(co.Phone)) left.Item().Text("Ph: " + co.Phone).FontSize(8);
                });
                r.ConstantItem(195).Column(right =>
                {
                    right.Item()
                        .Border(1).BorderColor("#1565C0")
                        .PaddingVertical(5).PaddingHorizontal(8)
                        .AlignCenter()
                        .Text("PAYMENT RECEIPT").FontSize(13).Bold().FontColor("#1565C0");
                    right.Item().Height(5);
                    // With no ReceiptNumber, the label is built from the Id. For example, Id 42
                    // gives "R42".
                    MBox(right, "Receipt No.", p.ReceiptNumber ?? $"R{p.Id}");
                    // In a .NET custom format, "/" is replaced by the current culture's date
                    // separator.
                    MBox(right, "Date", p.PaymentDate.ToString("dd/MM/yyyy"));
                    MBox(right, "Mode", p.PaymentMode ?? "---");
                    if (!string.IsNullOrEmpty(p.ReferenceNumber))
                        MBox(right, "Ref #", p.ReferenceNumber);
                    // The invoice row appears only when the payment is linked to an invoice, and
                    // it falls back to "---" when that invoice has no number.
                    if (p.SalesInvoice != null)
                        MBox(right, "Invoice #", p.SalesInvoice.InvoiceNumber ?? "---");
                });
            });

            // A 10-point space, a grey rule and an 8-point space set the header apart from the
            // sections that follow.
            col.Item().Height(10);
            col.Item().BorderTop(1).BorderColor("#AAAAAA");
            col.Item().Height(8);

            // These three calls append to col in sequence, so reordering them changes the order of
            // the sections on the page.
            ReceiptCustomer(col, p);
            col.Item().Height(16);
            ReceiptAmountBox(col, p, "#1565C0");
            ReceiptNotesAndFooter(col, p, co);
        });
    }
}
