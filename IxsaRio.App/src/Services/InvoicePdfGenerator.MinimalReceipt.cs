/*
 * Lays out a one-page payment receipt with QuestPDF in a single column. A header row puts the
 * company's logo, name and contact lines on the left and the receipt number, date, mode, reference
 * and invoice on the right. Below a heavy rule come the customer block from ReceiptCustomer and a
 * row giving the amount in words and in figures. A second rule follows, then any notes, the
 * signature row from ReceiptSignatureRow and a centred footer line.
 */
using System;
using Microsoft.EntityFrameworkCore;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Helpers;
using IxsaRio.Core.Models;
using IxsaRio.Data;

namespace IxsaRio.App.Services
{
    public static partial class InvoicePdfGenerator
    {
        /// <summary>
        /// Fills container c from payment p and company co; page size and margins come from
        /// whatever container the caller passes in.
        /// </summary>
        private static void MinReceipt(IContainer c, PaymentIn p, Company co)
        {
            c.Column(col =>
            {
                col.Item().Row(r =>
                {
                    r.RelativeItem().Column(left =>
                    {
                        // The logo is drawn only for a non-empty byte array, boxed to 48 by 120
                        // points, and FitArea scales it down to fit that box.
                        if (co.Logo != null && co.Logo.Length > 0)
                        {
                            left.Item().MaxHeight(48).MaxWidth(120).Image(co.Logo).FitArea();
                        }

                        left.Item().Text(co.CompanyName).FontSize(14).Bold();
                        if (!string.IsNullOrEmpty(co.AddressLine1)) left.Item().Text(co.AddressLine1).FontSize(8);
                        // Only City gates this line, so null State and PinCode print as empty
                        // text, e.g. City "Pune" alone gives "Pune,  - ".
                        if (!string.IsNullOrEmpty(co.City)) left.Item().Text($"{co.City}, {co.State} - {co.PinCode}").FontSize(8);
                        if (!string.IsNullOrEmpty(co.GSTIN)) left.Item().PaddingTop(2).Text("GSTIN: " + co.GSTIN).FontSize(8).Bold();
                        if (!string.IsNullOrEmpty(co.Phone)) left.Item().Text("Ph: " + co.Phone).FontSize(8);
                    });
                    // The right column is fixed at 200 points and the company block takes all
                    // remaining width.
                    r.ConstantItem(200).AlignRight().Column(right =>
                    {
                        right.Item().AlignRight().Text("PAYMENT RECEIPT").FontSize(18).Bold();
                        right.Item().Height(4);
                        right.Item().AlignRight().Text(t =>
                        {
                            t.Span("Receipt No.: ").FontSize(8).FontColor("#666666");
                            // The ?? replaces only null, so payment Id 57 with no receipt number
                            // shows "R57", but an empty string prints as blank.
                            t.Span(p.ReceiptNumber ?? $"R{p.Id}").FontSize(8).Bold();
                        });
                        right.Item().AlignRight().Text(t =>
                        {
                            t.Span("Date: ").FontSize(8).FontColor("#666666");
                            // In a .NET custom format the "/" is the current culture's date
                            // separator, not always a literal slash.
                            t.Span(p.PaymentDate.ToString("dd/MM/yyyy")).FontSize(8);
                        });
                        right.Item().AlignRight().Text(t =>
                        {
                            t.Span("Mode: ").FontSize(8).FontColor("#666666");
                            t.Span(p.PaymentMode ?? "---").FontSize(8);
                        });
                        if (!string.IsNullOrEmpty(p.ReferenceNumber))
                        {
                            right.Item().AlignRight().Text(t =>
                            {
                                t.Span("Ref: ").FontSize(8).FontColor("#666666");
                                t.Span(p.ReferenceNumber!).FontSize(8);
                            });
                        }
                        // The invoice line appears only when the SalesInvoice reference on the
                        // payment is non-null.
                        if (p.SalesInvoice != null)
                        {
                            right.Item().AlignRight().Text(t =>
                            {
                                t.Span("Invoice: ").FontSize(8).FontColor("#666666");
                                t.Span(p.SalesInvoice.InvoiceNumber ?? "---").FontSize(8);
                            });
                        }
                    });
                });
                col.Item().Height(6);
                // An empty item with a 2-point top border serves as a full-width black rule.
                col.Item().BorderTop(2).BorderColor("#000000");
                col.Item().Height(8);
                ReceiptCustomer(col, p);
                col.Item().Height(14);
                col.Item().Row(ar =>
                {
                    ar.RelativeItem().Column(left =>
                    {
                        left.Item().Text("Amount in Words:").FontSize(7.5f).Bold();
                        // The words come from the shared helper and the figure from the same
                        // Amount, so both always show one value.
                        left.Item().PaddingTop(4).Text(NumberToWords.ConvertToIndianWords(p.Amount)).FontSize(9.5f).Bold().Italic();
                    });
                    ar.ConstantItem(160).AlignRight().Column(right =>
                    {
                        right.Item().AlignRight().Text("Rs.").FontSize(10).FontColor("#666666");
                        // N2 adds digit grouping and two decimals, e.g. 12500.5 becomes
                        // "12,500.50" under a culture that groups with commas.
                        right.Item().AlignRight().Text(p.Amount.ToString("N2")).FontSize(22).Bold();
                    });
                });
                col.Item().Height(6);
                col.Item().BorderTop(2).BorderColor("#000000");
                if (!string.IsNullOrEmpty(p.Notes))
                {
                    col.Item().PaddingTop(8).Text(t =>
                    {
                        t.Span("Notes: ").FontSize(8).Bold();
                        t.Span(p.Notes).FontSize(8);
                    });
                }
                // A fixed 28-point gap leaves room above the signature row.
                col.Item().Height(28);
                ReceiptSignatureRow(col, p, co);
                col.Item().PaddingTop(10).AlignCenter().Text("This is a computer-generated document.").Italic().FontSize(7).FontColor("#888888");
            });
        }
    }
}
