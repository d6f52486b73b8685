/*
 * Renders the header of the compact invoice layout as one QuestPDF column with three stacked
 * bands. The first is a light grey company band holding the logo, the company details, the
 * document label from GetDocLabel, the copy label and contact lines. The second is a dark blue
 * meta bar with the invoice number, the dates, the place of supply and the tax scope. The third is
 * a billed-to block for the customer. CmpHeader draws only into the container it receives.
 * Optional fields are skipped when null or empty, so a band grows shorter instead of showing blank
 * lines.
 */
using IxsaRio.Core.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace IxsaRio.App.Services;

public static partial class InvoicePdfGenerator
{
    // ─────────────────────────────────────────────────────────────────────────
    // COMPACT LAYOUT
    // ─────────────────────────────────────────────────────────────────────────

    private static void CmpHeader(IContainer c, SalesInvoice inv, Company co,
        string template, string copyLabel)
    {
        c.Column(col =>
        {
            // LOGO + Company Name
            col.Item().Background("#F0F0F0").PaddingHorizontal(10).PaddingVertical(8)
                .Row(band =>
                {
                    // The logo slot is fixed at 68 points: a 62x52 image box plus 6 points of
                    // right padding. FitArea scales the logo into those limits. Without a logo, a
                    // bordered 52-point square shows the first character of the company name, or
                    // "Y" when the name is empty.
                    band.ConstantItem(68).PaddingRight(6).AlignMiddle().Column(logo =>
                    {
                        if (co.Logo != null && co.Logo.Length > 0)
                            logo.Item().MaxHeight(52).MaxWidth(62).Image(co.Logo).FitArea();
                        else
                            logo.Item().Width(52).Height(52).Border(1).BorderColor("#CCCCCC")
                                .AlignCenter().AlignMiddle()
                                .Text(co.CompanyName.Length > 0 ? co.CompanyName[0].ToString() : "Y")
                                .FontSize(22).Bold().FontColor("#AAAAAA");
                    });

                    // RelativeItem takes whatever width is left after the 68-point logo column and
                    // the 185-point right column, so long company details wrap here.
                    band.RelativeItem().Column(left =>
                    {
                        left.Item().Text(co.CompanyName).FontSize(14).Bold();
                        // Only City decides whether this line appears; State and PinCode are
                        // interpolated exactly as given.
                        if (!string.IsNullOrEmpty(co.City))
                            left.Item().Text($"{co.City}, {co.State} - {co.PinCode}").FontSize(8);
                        if (!string.IsNullOrEmpty(co.GSTIN))
                            left.Item().Text($"GSTIN: {co.GSTIN}").FontSize(8).Bold();
                        if (!string.IsNullOrEmpty(co.AddressLine1))
                            left.Item().Text(co.AddressLine1).FontSize(8);
                    });

                    // The 185-point right column stacks the document label first, then the
                    // optional copy label and contacts. Each item is right-aligned on its own.
                    band.ConstantItem(185).AlignRight().Column(right =>
                    {
                        right.Item().AlignRight().Text(GetDocLabel(template))
                            .FontSize(16).Bold().FontColor("#1A237E");
                        // A copy label X renders as "[ X ]" in small grey text under the document
                        // label.
                        if (!string.IsNullOrEmpty(copyLabel))
                            right.Item().AlignRight().Text($"[ {copyLabel} ]")
                                .FontSize(7.5f).FontColor("#888888");
                        if (!string.IsNullOrEmpty(co.Phone))
                            right.Item().AlignRight().Text($"Ph: {co.Phone}").FontSize(8);
                        if (!string.IsNullOrEmpty(co.Email))
                            right.Item().AlignRight().Text(co.Email).FontSize(8);
                        if (!string.IsNullOrEmpty(co.PAN))
                            right.Item().AlignRight().Text($"PAN: {co.PAN}").FontSize(8);
                    });
                });

            // META BAR
            col.Item().Background("#1A237E").PaddingHorizontal(10).PaddingVertical(4)
                .Row(meta =>
                {
                    // AutoItem sizes each cell to its own text, so the fields run left to right,
                    // separated by muted "|" cells.
                    meta.AutoItem().Text(t =>
                    {
                        t.Span("Invoice: ").FontSize(8).Bold().FontColor(Colors.White);
                        t.Span(inv.InvoiceNumber ?? "---").FontSize(8).FontColor(Colors.White);
                    });
                    meta.AutoItem().Text("   |   ").FontSize(8).FontColor("#8892BE");
                    meta.AutoItem().Text(t =>
                    {
                        t.Span("Date: ").FontSize(8).Bold().FontColor(Colors.White);
                        t.Span(inv.InvoiceDate.ToString("dd/MM/yyyy")).FontSize(8).FontColor(Colors.White);
                    });
                    // The due date and the separator before it are added together, so a missing
                    // due date leaves no doubled separator.
                    if (inv.DueDate.HasValue)
                    {
                        meta.AutoItem().Text("   |   ").FontSize(8).FontColor("#8892BE");
                        meta.AutoItem().Text(t =>
                        {
                            t.Span("Due: ").FontSize(8).Bold().FontColor(Colors.White);
                            t.Span(inv.DueDate.Value.ToString("dd/MM/yyyy")).FontSize(8).FontColor(Colors.White);
                        });
                    }
                    meta.AutoItem().Text("   |   ").FontSize(8).FontColor("#8892BE");
                    meta.AutoItem().Text(t =>
                    {
                        t.Span("POS: ").FontSize(8).Bold().FontColor(Colors.White);
                        // The place of supply falls back first to the company state and then to
                        // "---".
                        t.Span(inv.PlaceOfSupply ?? co.State ?? "---").FontSize(8).FontColor(Colors.White);
                    });
                    meta.AutoItem().Text("   |   ").FontSize(8).FontColor("#8892BE");
                    meta.AutoItem().Text(t =>
                    {
                        // The IsInterState flag only picks the label text here; it is shown in a
                        // dimmer colour than the other fields.
                        t.Span(inv.IsInterState ? "Inter-State" : "Intra-State")
                         .FontSize(8).FontColor("#AAAACC");
                    });
                });

            // BILLED TO
            col.Item().Background("#F8F8F8").PaddingHorizontal(10).PaddingVertical(6).Column(bt =>
            {
                bt.Item().Text("BILLED TO").FontSize(7).Bold().FontColor("#888888");
                // Without a customer, only the "BILLED TO" caption is drawn.
                if (inv.Customer != null)
                {
                    bt.Item().PaddingTop(2).Text(inv.Customer.Name).FontSize(10).Bold();
                    if (!string.IsNullOrEmpty(inv.Customer.AddressLine1))
                        bt.Item().Text(inv.Customer.AddressLine1).FontSize(8);
                    if (!string.IsNullOrEmpty(inv.Customer.AddressLine2))
                        bt.Item().Text(inv.Customer.AddressLine2).FontSize(8);
                    if (!string.IsNullOrEmpty(inv.Customer.City))
                        bt.Item().Text($"{inv.Customer.City}, {inv.Customer.State} - {inv.Customer.PinCode}").FontSize(8);
                    // GSTIN and phone share one row. The three trailing spaces after the GSTIN
                    // keep the two apart when both are present.
                    bt.Item().Row(cr =>
                    {
                        if (!string.IsNullOrEmpty(inv.Customer.GSTIN))
                            cr.AutoItem().Text("GSTIN: " + inv.Customer.GSTIN + "   ").FontSize(8).Bold();
                        if (!string.IsNullOrEmpty(inv.Customer.Phone))
                            cr.AutoItem().Text("Ph: " + inv.Customer.Phone).FontSize(8);
                    });
                }
            });

            // This empty 4-point item spaces the header from whatever the caller places below it.
            col.Item().Height(4);
        });
    }
}
