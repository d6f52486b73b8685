/*
 * Lays out two parts of a sales invoice PDF with QuestPDF: a minimal line-item body with a totals
 * summary, and a boxed header. MinContent reads ShowGST(template) once and uses the result to pick
 * a ten-column or seven-column item table and to decide whether tax lines appear in the totals.
 * Below the table it places a flexible left column, with the amount in words, notes and payment
 * status, beside a fixed-width totals stack that ends in a black TOTAL bar. BoxHeader stacks a
 * bordered title strip, a three-cell row (logo, company details, invoice details) and a bill-to
 * box. Both methods draw into the container they are given and read only the invoice and company
 * objects.
 */
using System;
using Microsoft.EntityFrameworkCore;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Helpers;
using IxsaRio.Data;
using IxsaRio.Core.Models;

namespace IxsaRio.App.Services;

public static partial class InvoicePdfGenerator
{
    // ═══════════════════════════════════════════════════════════════
    // MINIMAL INVOICE TEMPLATE
    // ═══════════════════════════════════════════════════════════════
    private static void MinContent(IContainer c, SalesInvoice inv, string template)
    {
        // Computed once so the table layout and the totals block agree on whether tax columns and
        // tax lines are shown.
        bool gst = ShowGST(template);

        c.Column(col =>
        {
            col.Item().Table(table =>
            {
                if (gst)
                {
                    table.ColumnsDefinition(cd =>
                    {
                        // Description is the only relative column, so it takes all width left
                        // after the nine fixed columns (24+48+42+30+60+52+60+36+62 = 414 points),
                        // whatever its factor.
                        cd.ConstantColumn(24);  cd.RelativeColumn(4);
                        cd.ConstantColumn(48);  cd.ConstantColumn(42);
                        cd.ConstantColumn(30);  cd.ConstantColumn(60);
                        cd.ConstantColumn(52);  cd.ConstantColumn(60);
                        cd.ConstantColumn(36);  cd.ConstantColumn(62);
                    });

                    // Header order, column definitions and the per-item cell sequence must match
                    // one to one, because QuestPDF places table cells left to right; a missing or
                    // extra cell would shift every later row. The boolean flag is set for the
                    // numeric columns.
                    table.Header(h =>
                    {
                        Hdr(h, "S.No", false); Hdr(h, "Description", false);
                        Hdr(h, "HSN", false); Hdr(h, "Qty", true);
                        Hdr(h, "Unit", false); Hdr(h, "Rate", true);
                        Hdr(h, "Disc%", true); Hdr(h, "Taxable", true);
                        Hdr(h, "Tax%", true); Hdr(h, "Amount", true);
                    });

                    // With no item collection the table still renders, showing only its header
                    // row.
                    if (inv.Items != null)
                    {
                        // Serial numbers start at 1 and follow the enumeration order of Items.
                        int idx = 0;
                        foreach (var item in inv.Items)
                        {
                            idx++;
                            MinTD(table, idx.ToString(), false);
                            MinTD(table, item.ProductName ?? "", false);
                            MinTD(table, item.HSNCode ?? "", false);
                            MinTD(table, item.Quantity.ToString("N2"), true);
                            MinTD(table, item.Unit ?? "", false);
                            MinTD(table, item.Rate.ToString("N2"), true);
                            // A discount of zero or below prints "-" rather than "0.0%"; otherwise
                            // it is shown with one decimal, e.g. 12.5 becomes "12.5%".
                            MinTD(table, item.DiscountPercent > 0 ? $"{item.DiscountPercent:N1}%" : "-", true);
                            MinTD(table, item.TaxableAmount.ToString("N2"), true);
                            // The GST rate uses default number formatting, unlike the fixed
                            // two-decimal amounts around it.
                            MinTD(table, $"{item.GSTRate}%", true);
                            // Only the Amount cell receives the fourth argument.
                            MinTD(table, item.TotalAmount.ToString("N2"), true, true);
                        }
                    }
                }
                else
                {
                    // Seven columns with no Disc%, Taxable or Tax% fields; the six fixed widths
                    // total 308 points and Description takes the rest.
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(26); cd.RelativeColumn(5);
                        cd.ConstantColumn(52); cd.ConstantColumn(48);
                        cd.ConstantColumn(34); cd.ConstantColumn(72);
                        cd.ConstantColumn(76);
                    });

                    table.Header(h =>
                    {
                        Hdr(h, "S.No", false); Hdr(h, "Description", false);
                        Hdr(h, "HSN", false); Hdr(h, "Qty", true);
                        Hdr(h, "Unit", false); Hdr(h, "Rate", true);
                        Hdr(h, "Amount", true);
                    });

                    if (inv.Items != null)
                    {
                        int idx = 0;
                        foreach (var item in inv.Items)
                        {
                            idx++;
                            MinTD(table, idx.ToString(), false);
                            MinTD(table, item.ProductName ?? "", false);
                            MinTD(table, item.HSNCode ?? "", false);
                            MinTD(table, item.Quantity.ToString("N2"), true);
                            MinTD(table, item.Unit ?? "", false);
                            MinTD(table, item.Rate.ToString("N2"), true);
                            // Amount shows TotalAmount here as well, so any tax inside that figure
                            // is not broken out in this layout.
                            MinTD(table, item.TotalAmount.ToString("N2"), true, true);
                        }
                    }
                }
            });

            // A 10-point gap, a thin grey rule and an 8-point gap separate the item table from the
            // summary row.
            col.Item().Height(10);
            col.Item().BorderTop(0.5f).BorderColor("#AAAAAA");
            col.Item().Height(8);

            // The left column flexes, a 12-point spacer follows, and the totals column is fixed at
            // 200 points.
            col.Item().Row(row =>
            {
                row.RelativeItem(1).Column(left =>
                {
                    // The words come from GrandTotal, the same value printed in the TOTAL bar
                    // below.
                    left.Item().Text(NumberToWords.ConvertToIndianWords(inv.GrandTotal)).FontSize(8.5f).Bold().Italic();
                    left.Item().PaddingTop(4).Text("Thanks for your Business!").FontSize(8).FontColor("#555555");

                    if (!string.IsNullOrEmpty(inv.Notes))
                        left.Item().PaddingTop(6).Text(t => { t.Span("Notes: ").Bold().FontSize(8); t.Span(inv.Notes).FontSize(8); });

                    // The Paid and Due line is written only when a payment status is present, even
                    // if AmountPaid is non-zero.
                    if (!string.IsNullOrEmpty(inv.PaymentStatus))
                    {
                        left.Item().PaddingTop(8).Text(t => { t.Span("Status: ").Bold().FontSize(8); t.Span(inv.PaymentStatus).FontSize(8); });
                        left.Item().Text(t => { t.Span("Paid: Rs.").Bold().FontSize(8); t.Span(inv.AmountPaid.ToString("N2")).FontSize(8); t.Span("   Due: Rs.").Bold().FontSize(8); t.Span(inv.BalanceDue.ToString("N2")).FontSize(8); });
                    }
                });

                row.ConstantItem(12);

                row.ConstantItem(200).Column(t =>
                {
                    MinSR(t, "Sub Total", inv.SubTotal.ToString("N2"));
                    // Shown only for a positive discount, with a leading minus added to the
                    // formatted amount.
                    if (inv.DiscountAmount > 0) MinSR(t, "Discount (-)", $"- {inv.DiscountAmount:N2}");
                    if (gst)
                    {
                        // IsInterState chooses between the CGST and SGST pair and a single IGST
                        // line; the header's Supply Type reads the same flag.
                        if (!inv.IsInterState)
                        {
                            MinSR(t, "CGST", inv.TotalCGST.ToString("N2"));
                            MinSR(t, "SGST", inv.TotalSGST.ToString("N2"));
                        }
                        else
                        {
                            MinSR(t, "IGST", inv.TotalIGST.ToString("N2"));
                        }
                        if (inv.TotalCess > 0) MinSR(t, "Cess", inv.TotalCess.ToString("N2"));
                    }
                    // Round Off appears for any non-zero value, positive or negative, printed with
                    // its own sign.
                    if (inv.RoundOff != 0) MinSR(t, "Round Off", inv.RoundOff.ToString("N2"));

                    // A 1-point black rule followed by a black bar with white text; the amount
                    // sits in a 95-point right-aligned slot.
                    t.Item().Height(1).Background("#000000");
                    t.Item().Background("#000000").PaddingVertical(7).PaddingHorizontal(5).Row(r =>
                    {
                        r.RelativeItem(1).Text("TOTAL").FontSize(11).Bold().FontColor("#FFFFFF");
                        r.ConstantItem(95).AlignRight().Text($"Rs. {inv.GrandTotal:N2}").FontSize(11).Bold().FontColor("#FFFFFF");
                    });
                });
            });
        });
    }

    // ═══════════════════════════════════════════════════════════════
    // BOX-MODEL HEADER
    // ═══════════════════════════════════════════════════════════════
    private static void BoxHeader(IContainer c, SalesInvoice inv, Company co, string template, string copyLabel)
    {
        c.Column(col =>
        {
            // The centred title comes from GetDocLabel(template), and copyLabel fills a 120-point
            // slot at the right of the same strip.
            col.Item().Border(1.5f).BorderColor("#222222").PaddingVertical(6).PaddingHorizontal(12).Row(tr =>
            {
                tr.RelativeItem().AlignCenter().Text(GetDocLabel(template)).FontSize(14).Bold();
                tr.ConstantItem(120).AlignRight().Text(copyLabel).FontSize(8).FontColor("#666666");
            });

            col.Item().Row(hr =>
            {
                // The 70-point logo cell draws the image only when Logo holds at least one byte;
                // otherwise it shows the first character of CompanyName, or "Y" when the name is
                // empty.
                hr.ConstantItem(70).Border(1).BorderColor("#333333").PaddingHorizontal(6).PaddingVertical(6)
                    .AlignMiddle().AlignCenter().Column(logo =>
                {
                    if (co.Logo != null && co.Logo.Length > 0)
                        logo.Item().MaxHeight(55).MaxWidth(62).Image(co.Logo).FitArea();
                    else
                        logo.Item().Width(50).Height(50).AlignCenter().AlignMiddle()
                            .Text(co.CompanyName.Length > 0 ? co.CompanyName[0].ToString() : "Y")
                            .FontSize(22).Bold().FontColor("#555555");
                });

                hr.RelativeItem().Border(1).BorderColor("#333333").PaddingVertical(6)
                    .PaddingHorizontal(8).Column(left =>
                {
                    left.Item().Text(co.CompanyName).FontSize(13).Bold();
                    if (!string.IsNullOrEmpty(co.AddressLine1)) left.Item().Text(co.AddressLine1).FontSize(8);
                    if (!string.IsNullOrEmpty(co.AddressLine2)) left.Item().Text(co.AddressLine2).FontSize(8);
                    // Only City is tested here; State and PinCode are inserted as they are, so
                    // either may print blank inside the line.
                    if (!string.IsNullOrEmpty(co.City)) left.Item().Text($"{co.City}, {co.State} - {co.PinCode}").FontSize(8);
                    if (!string.IsNullOrEmpty(co.Phone)) left.Item().Text("Ph: " + co.Phone).FontSize(8);
                    // GSTIN gets 3 points of extra top padding and bold type to set it apart from
                    // the address lines.
                    if (!string.IsNullOrEmpty(co.GSTIN)) left.Item().PaddingTop(3).Text("GSTIN: " + co.GSTIN).FontSize(8).Bold();
                    if (!string.IsNullOrEmpty(co.PAN)) left.Item().Text("PAN: " + co.PAN).FontSize(8);
                });

                hr.ConstantItem(190).Border(1).BorderColor("#333333").PaddingVertical(6)
                    .PaddingHorizontal(8).Column(right =>
                {
                    right.Item().Text("INVOICE DETAILS").FontSize(7.5f).Bold().FontColor("#444444");
                    right.Item().Height(4);
                    // Fixed-width 190-point cell; a missing invoice number prints "---".
                    BMBox(right, "Invoice No", inv.InvoiceNumber ?? "---");
                    BMBox(right, "Invoice Date", inv.InvoiceDate.ToString("dd/MM/yyyy"));
                    // The due date row is omitted entirely when DueDate has no value.
                    if (inv.DueDate.HasValue) BMBox(right, "Due Date", inv.DueDate.Value.ToString("dd/MM/yyyy"));
                    // Place of Supply falls back to the company's State, then to "---" when both
                    // are null.
                    BMBox(right, "Place of Supply", inv.PlaceOfSupply ?? co.State ?? "---");
                    BMBox(right, "Supply Type", inv.IsInterState ? "Inter-State" : "Intra-State");
                });
            });

            col.Item().Border(1).BorderColor("#333333").PaddingVertical(6)
                .PaddingHorizontal(8).Column(bt =>
            {
                bt.Item().Text("CONSIGNEE / BILL TO").FontSize(7.5f).Bold().FontColor("#444444");
                // Without a customer the bill-to box shows only its caption.
                if (inv.Customer != null)
                {
                    bt.Item().PaddingTop(2).Text(inv.Customer.Name).FontSize(10).Bold();
                    if (!string.IsNullOrEmpty(inv.Customer.AddressLine1)) bt.Item().Text(inv.Customer.AddressLine1).FontSize(8);
                    if (!string.IsNullOrEmpty(inv.Customer.AddressLine2)) bt.Item().Text(inv.Customer.AddressLine2).FontSize(8);
                    if (!string.IsNullOrEmpty(inv.Customer.City)) bt.Item().Text($"{inv.Customer.City}, {inv.Customer.State} - {inv.Customer.PinCode}").FontSize(8);
                    bt.Item().Row(cr =>
                    {
                        // AutoItem sizes each cell to its text; the trailing spaces after the
                        // GSTIN keep it apart from the phone number on the same row.
                        if (!string.IsNullOrEmpty(inv.Customer.GSTIN)) cr.AutoItem().Text("GSTIN: " + inv.Customer.GSTIN + "   ").FontSize(8).Bold();
                        if (!string.IsNullOrEmpty(inv.Customer.Phone)) cr.AutoItem().Text("Ph: " + inv.Customer.Phone).FontSize(8);
                    });
                }
            });
        });
    }
}
