/*
 * Lays out a compact payment receipt with QuestPDF's fluent API. CmpReceipt builds the whole
 * receipt inside the container it is given, as a stack of sections: a company header band, a dark
 * metadata strip, the payer block, the amount in words and figures, optional invoice and notes
 * lines, and a signature footer. It reads only the PaymentIn and Company passed to it.
 * ReceiptCustomer and ReceiptAmountBox instead append items to a column the caller owns. They
 * repeat the payer and amount sections with different sizes, a border, and an amount colour chosen
 * by the caller.
 */
using IxsaRio.Core.Models;
using IxsaRio.Core.Helpers;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace IxsaRio.App.Services
{
    public static partial class InvoicePdfGenerator
    {
        // ========== RECEIPT ==========
        private static void CmpReceipt(IContainer c, PaymentIn p, Company co)
        {
            // Each col.Item() is one vertical slot, and the slots render top to bottom in the
            // order they are added, so the order of the blocks below is the order of the sections
            // on the page.
            c.Column(col =>
            {
                // Header band
                col.Item().Background("#F0F0F0")
                    .PaddingVertical(8).PaddingHorizontal(10)
                    .Row(band =>
                    {
                        // The relative left item takes whatever width remains after the fixed
                        // 180-point right column.
                        band.RelativeItem(1).Column(left =>
                        {
                            // The property pattern fails on a null array as well as an empty one,
                            // so a missing logo needs no separate check. FitArea scales the image
                            // to fit inside the 110 by 40 box.
                            if (co.Logo is { Length: > 0 })
                                left.Item().MaxHeight(40).MaxWidth(110).Image(co.Logo).FitArea();
                            left.Item().Text(co.CompanyName).Bold().FontSize(14);
                            // Only City is tested; State is concatenated as is, and a null State
                            // concatenates as empty, giving "City, ".
                            if (!string.IsNullOrEmpty(co.City))
                                left.Item().Text(co.City + ", " + co.State).FontSize(8);
                            if (!string.IsNullOrEmpty(co.GSTIN))
                                left.Item().Text("GSTIN: " + co.GSTIN).FontSize(8).Bold();
                        });
                        band.ConstantItem(180).AlignRight().Column(right =>
                        {
                            right.Item().AlignRight().Text("PAYMENT RECEIPT")
                                .Bold().FontSize(16).FontColor("#1A237E");
                            if (!string.IsNullOrEmpty(co.Phone))
                                right.Item().AlignRight().Text("Ph: " + co.Phone).FontSize(8);
                            if (!string.IsNullOrEmpty(co.Email))
                                right.Item().AlignRight().Text(co.Email).FontSize(8);
                        });
                    });

                // Metadata
                col.Item().Background("#1A237E").PaddingVertical(4).PaddingHorizontal(10)
                    .Row(meta =>
                    {
                        // AutoItem sizes each item to its own text, so the fields and separators
                        // sit side by side at their natural widths rather than sharing the row
                        // evenly.
                        meta.AutoItem().Text(t =>
                        {
                            t.Span("Receipt: ").FontSize(8).Bold().FontColor("#FFFFFF");
                            // The + binds tighter than ??, so the fallback is the whole string "R"
                            // + Id. For example, a null ReceiptNumber with Id 42 prints "R42".
                            t.Span(p.ReceiptNumber ?? "R" + p.Id).FontSize(8).FontColor("#FFFFFF");
                        });
                        meta.AutoItem().Text("   |   ").FontSize(8).FontColor("#8892BE");
                        meta.AutoItem().Text(t =>
                        {
                            t.Span("Date: ").FontSize(8).Bold().FontColor("#FFFFFF");
                            // In a .NET custom format the "/" is replaced by the current culture's
                            // date separator, so the printed separator depends on the culture.
                            t.Span(p.PaymentDate.ToString("dd/MM/yyyy")).FontSize(8).FontColor("#FFFFFF");
                        });
                        meta.AutoItem().Text("   |   ").FontSize(8).FontColor("#8892BE");
                        meta.AutoItem().Text(t =>
                        {
                            t.Span("Mode: ").FontSize(8).Bold().FontColor("#FFFFFF");
                            t.Span(p.PaymentMode ?? "---").FontSize(8).FontColor("#FFFFFF");
                        });
                        // The separator and the Ref field are added together, so without a
                        // reference the strip ends at the Mode field with no trailing separator.
                        if (!string.IsNullOrEmpty(p.ReferenceNumber))
                        {
                            meta.AutoItem().Text("   |   ").FontSize(8).FontColor("#8892BE");
                            meta.AutoItem().Text(t =>
                            {
                                t.Span("Ref: ").FontSize(8).Bold().FontColor("#FFFFFF");
                                t.Span(p.ReferenceNumber).FontSize(8).FontColor("#FFFFFF");
                            });
                        }
                    });

                // Customer
                col.Item().Background("#F8F8F8").PaddingVertical(6).PaddingHorizontal(10).Column(bt =>
                {
                    bt.Item().Text("RECEIVED FROM").Bold().FontSize(7).FontColor("#888888");
                    // With no customer, only the "RECEIVED FROM" label is drawn and the band stays
                    // nearly empty.
                    if (p.Customer is not null)
                    {
                        bt.Item().PaddingTop(2).Text(p.Customer.Name).Bold().FontSize(11);
                        if (!string.IsNullOrEmpty(p.Customer.AddressLine1))
                            bt.Item().Text(p.Customer.AddressLine1).FontSize(8);
                        if (!string.IsNullOrEmpty(p.Customer.City))
                            bt.Item().Text(p.Customer.City + ", " + p.Customer.State).FontSize(8);
                        // GSTIN and phone share one row. The three trailing spaces in the GSTIN
                        // text are the only gap between them, and the row is still added when both
                        // are empty.
                        bt.Item().Row(cr =>
                        {
                            if (!string.IsNullOrEmpty(p.Customer.GSTIN))
                                cr.AutoItem().Text("GSTIN: " + p.Customer.GSTIN + "   ").Bold().FontSize(8);
                            if (!string.IsNullOrEmpty(p.Customer.Phone))
                                cr.AutoItem().Text("Ph: " + p.Customer.Phone).FontSize(8);
                        });
                    }
                });

                // Amount box
                col.Item().Height(14);
                col.Item().PaddingHorizontal(10).Row(ar =>
                {
                    ar.RelativeItem(1).Column(left =>
                    {
                        left.Item().Text("Amount in Words:").Bold().FontSize(7.5f).FontColor("#666666");
                        // The words come from NumberToWords.ConvertToIndianWords and share a row
                        // with the figure, so long text wraps inside the relative width.
                        left.Item().PaddingTop(4).Text(NumberToWords.ConvertToIndianWords(p.Amount)).Bold().FontSize(9.5f).Italic();
                    });
                    ar.ConstantItem(165).AlignRight().Column(right =>
                    {
                        right.Item().Text("Amount Received").Bold().FontSize(7.5f).FontColor("#666666");
                        // N2 gives two decimals with grouping from the current culture; for
                        // example, 1234.5 prints as "Rs. 1,234.50" under en-US.
                        right.Item().PaddingTop(4).Text($"Rs. {p.Amount:N2}")
                            .Bold().FontSize(16).FontColor("#1A237E");
                    });
                });

                // Invoice reference
                if (p.SalesInvoice is not null)
                {
                    // The line is drawn only when a linked invoice object is present. A present
                    // invoice with a null number still prints the line, with "---".
                    col.Item().PaddingTop(6).PaddingHorizontal(10).Text(t =>
                    {
                        t.Span("Against Invoice: ").Bold().FontSize(8);
                        t.Span(p.SalesInvoice.InvoiceNumber ?? "---").FontSize(8);
                    });
                }

                // Notes
                if (!string.IsNullOrEmpty(p.Notes))
                    col.Item().PaddingTop(4).PaddingHorizontal(10).Text(t =>
                    {
                        t.Span("Notes: ").Bold().FontSize(8);
                        t.Span(p.Notes).FontSize(8);
                    });

                // Footer
                col.Item().Height(20);
                // The top border draws a rule above the footer row, which holds the thanks text on
                // the left and a 170-point signature column on the right.
                col.Item().BorderTop(1).BorderColor("#CCCCCC").PaddingTop(8).Row(row =>
                {
                    row.RelativeItem(1).Text("Received with thanks.").Bold().FontSize(9);
                    row.ConstantItem(170).AlignRight().Column(sig =>
                    {
                        // As with the logo, both null and empty signature bytes skip the image.
                        if (co.SignatureImage is { Length: > 0 })
                            sig.Item().MaxHeight(45).AlignRight().Image(co.SignatureImage).FitArea();
                        // The signature line is the top border of the label item, so it is drawn
                        // whether or not an image exists.
                        sig.Item().BorderTop(1).BorderColor("#999999")
                            .PaddingTop(3).AlignCenter()
                            .Text("Authorised Signatory").FontSize(7.5f).Italic();
                        sig.Item().AlignCenter().Text("For " + co.CompanyName).Bold().FontSize(7.5f);
                    });
                });
                col.Item().PaddingTop(8).AlignCenter()
                    .Text("This is a computer-generated document.").FontSize(7).FontColor("#888888").Italic();
            });
        }

        /// <summary>
        /// Adds payer details to the caller's column. It prints the label, then returns early when
        /// there is no customer. Unlike the block in CmpReceipt, it uses a 12-point name and puts
        /// GSTIN and phone on separate lines.
        /// </summary>
        private static void ReceiptCustomer(ColumnDescriptor col, PaymentIn p)
        {
            col.Item().Text("Received From:").Bold().FontSize(8).FontColor("#666666");
            if (p.Customer is null) return;
            col.Item().PaddingTop(2).Text(p.Customer.Name).Bold().FontSize(12);
            if (!string.IsNullOrEmpty(p.Customer.AddressLine1))
                col.Item().Text(p.Customer.AddressLine1).FontSize(8);
            if (!string.IsNullOrEmpty(p.Customer.City))
                col.Item().Text(p.Customer.City + ", " + p.Customer.State).FontSize(8);
            if (!string.IsNullOrEmpty(p.Customer.GSTIN))
                col.Item().Text("GSTIN: " + p.Customer.GSTIN).Bold().FontSize(8);
            if (!string.IsNullOrEmpty(p.Customer.Phone))
                col.Item().Text("Ph: " + p.Customer.Phone).FontSize(8);
        }

        /// <summary>
        /// Adds a bordered amount row to the caller's column, with a 160-point figure column.
        /// amountColor is passed straight to FontColor, so it must be a colour string QuestPDF
        /// accepts, such as the "#1A237E" used above.
        /// </summary>
        private static void ReceiptAmountBox(ColumnDescriptor col, PaymentIn p, string amountColor)
        {
            col.Item().Border(1).BorderColor("#AAAAAA").Padding(12).Row(ar =>
            {
                ar.RelativeItem(1).Column(left =>
                {
                    left.Item().Text("Amount in Words:").Bold().FontSize(7.5f).FontColor("#666666");
                    left.Item().PaddingTop(4).Text(NumberToWords.ConvertToIndianWords(p.Amount)).Bold().FontSize(9.5f).Italic();
                });
                ar.ConstantItem(160).AlignRight().Column(right =>
                {
                    right.Item().Text("Amount Received").Bold().FontSize(7.5f).FontColor("#666666");
                    right.Item().PaddingTop(4).Text($"Rs. {p.Amount:N2}")
                        .Bold().FontSize(16).FontColor(amountColor);
                });
            });
        }
    }
}
