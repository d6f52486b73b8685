/*
 * Lays out a bordered payment receipt voucher for one incoming payment with QuestPDF, drawing into
 * the container it is given and returning nothing. Boxes stack in a single column: a title, a
 * header row pairing the company block with the receipt details, the payer block, the amount box,
 * optional notes and a signature footer. Only the payment and company passed in are read, and each
 * label-value line in the details box goes through BMBox. Most optional fields are dropped when
 * null or empty, so the layout shrinks instead of printing blank labels.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace IxsaRio.App.Services;

public static partial class InvoicePdfGenerator
{
    private static void BoxReceipt(IContainer c, Core.Models.PaymentIn p, Core.Models.Company co)
    {
        c.Column(c =>
        {
            // Title
            c.Item().Border(1.5f).BorderColor("#222222").PaddingVertical(6).PaddingHorizontal(12).AlignCenter()
                .Text("PAYMENT RECEIPT VOUCHER").Bold().FontSize(14);

            // Header: Company + Receipt number
            c.Item().Row(hr =>
            {
                // Company
                hr.RelativeItem(1).Border(1).BorderColor("#333333").PaddingVertical(6).PaddingHorizontal(8).Column(left =>
                {
                    // Both null and zero-length logos are skipped, so an empty byte array never
                    // reaches Image; MaxHeight, MaxWidth and FitArea scale the picture into a 110
                    // by 45 area.
                    if (co.Logo != null && co.Logo.Length > 0)
                        left.Item().MaxHeight(45).MaxWidth(110).Image(co.Logo).FitArea();

                    left.Item().Text(co.CompanyName).Bold().FontSize(13);
                    if (!string.IsNullOrEmpty(co.AddressLine1)) left.Item().Text(co.AddressLine1).FontSize(8);
                    // Only City decides whether this line appears; State and PinCode are
                    // interpolated as they stand.
                    if (!string.IsNullOrEmpty(co.City)) left.Item().Text($"{co.City}, {co.State} - {co.PinCode}").FontSize(8);
                    if (!string.IsNullOrEmpty(co.GSTIN)) left.Item().PaddingTop(2).Text("GSTIN: " + co.GSTIN).Bold().FontSize(8);
                    if (!string.IsNullOrEmpty(co.Phone)) left.Item().Text("Ph: " + co.Phone).FontSize(8);
                });

                // Receipt details
                hr.ConstantItem(190).Border(1).BorderColor("#333333").PaddingVertical(6).PaddingHorizontal(8).Column(right =>
                {
                    right.Item().Text("RECEIPT DETAILS").Bold().FontSize(7.5f).FontColor("#444444");
                    right.Item().Height(4);

                    // A null receipt number falls back to R plus the record id, so Id 42 prints
                    // "R42"; an empty string is printed as it is.
                    BMBox(right, "Receipt No", p.ReceiptNumber ?? $"R{p.Id}");
                    // In a .NET custom format the slash becomes the current culture's date
                    // separator.
                    BMBox(right, "Date", p.PaymentDate.ToString("dd/MM/yyyy"));
                    BMBox(right, "Mode", p.PaymentMode ?? "---");
                    if (!string.IsNullOrEmpty(p.ReferenceNumber)) BMBox(right, "Ref #", p.ReferenceNumber);
                    // The invoice line appears only when the payment is linked to a sales invoice.
                    if (p.SalesInvoice != null) BMBox(right, "Invoice #", p.SalesInvoice.InvoiceNumber ?? "---");
                });
            });

            // Received From
            c.Item().Border(1).BorderColor("#333333").PaddingVertical(6).PaddingHorizontal(8).Column(bt =>
            {
                bt.Item().Text("RECEIVED FROM").Bold().FontSize(7.5f).FontColor("#444444");
                // Without a customer the box keeps only its heading.
                if (p.Customer != null)
                {
                    bt.Item().PaddingTop(2).Text(p.Customer.Name).Bold().FontSize(11);
                    if (!string.IsNullOrEmpty(p.Customer.AddressLine1)) bt.Item().Text(p.Customer.AddressLine1).FontSize(8);
                    if (!string.IsNullOrEmpty(p.Customer.City)) bt.Item().Text($"{p.Customer.City}, {p.Customer.State}").FontSize(8);
                    // GSTIN and phone sit side by side, with the trailing spaces in the GSTIN text
                    // keeping them apart; the row is added even when both are empty.
                    bt.Item().Row(cr =>
                    {
                        if (!string.IsNullOrEmpty(p.Customer.GSTIN)) cr.AutoItem().Text("GSTIN: " + p.Customer.GSTIN + "   ").Bold().FontSize(8);
                        if (!string.IsNullOrEmpty(p.Customer.Phone)) cr.AutoItem().Text("Ph: " + p.Customer.Phone).FontSize(8);
                    });
                }
            });

            c.Item().Height(10);

            // Amount box
            c.Item().Border(1.5f).BorderColor("#333333").Padding(12).Row(ar =>
            {
                ar.RelativeItem(1).Column(left =>
                {
                    left.Item().Text("Amount in Words:").Bold().FontSize(7.5f).FontColor("#666666");
                    // The same amount is shown in Indian-style words here and in figures in the
                    // right-hand column.
                    left.Item().PaddingTop(4).Text(Core.Helpers.NumberToWords.ConvertToIndianWords(p.Amount)).Bold().FontSize(9.5f).Italic();
                });
                ar.ConstantItem(165).AlignRight().Column(right =>
                {
                    right.Item().Text("AMOUNT RECEIVED").Bold().FontSize(7.5f).FontColor("#444444");
                    // N2 gives two decimals with culture grouping, e.g. 1234.5 prints "Rs.
                    // 1,234.50" where thousands are grouped with a comma.
                    right.Item().PaddingTop(4).Text($"Rs. {p.Amount:N2}").Bold().FontSize(15);
                });
            });

            // Notes
            if (!string.IsNullOrEmpty(p.Notes))
            {
                // Spans keep the bold label and the plain note text on one wrapping line.
                c.Item().PaddingTop(10).Text(t =>
                {
                    t.Span("Notes: ").Bold().FontSize(8);
                    t.Span(p.Notes).FontSize(8);
                });
            }

            c.Item().Height(20);
            c.Item().BorderTop(1.5f).BorderColor("#222222").PaddingTop(8).Row(row =>
            {
                row.RelativeItem(1).Text("Received with thanks.").Bold().FontSize(9);

                row.ConstantItem(170).AlignRight().Column(sig =>
                {
                    // When no signature image is stored, the rule and caption below still leave
                    // space for a hand signature.
                    if (co.SignatureImage != null && co.SignatureImage.Length > 0)
                    {
                        sig.Item().MaxHeight(45).AlignRight().Image(co.SignatureImage).FitArea();
                    }

                    sig.Item().BorderTop(1).BorderColor("#999999").PaddingTop(3).AlignCenter().Text("Authorised Signatory").Italic().FontSize(7.5f);
                    sig.Item().AlignCenter().Text("For " + co.CompanyName).Bold().FontSize(7.5f);
                });
            });

            c.Item().PaddingTop(8).AlignCenter().Text("This is a computer-generated document.").Italic().FontSize(7).FontColor("#888888");
        });
    }
}
