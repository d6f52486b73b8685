/*
 * Builds invoice and payment-receipt PDFs with QuestPDF, saves them under the user's local
 * application data folder and can open them in the shell's default viewer. A template name is
 * mapped by GetLayout to a layout family and by GetDocLabel to a heading. InvoicePage and
 * ReceiptPage use that layout to pick the header, content and footer builders. Generate sends
 * dual-copy and half-page templates to their own multi-copy page builders; every other template
 * gets one ORIGINAL page and an optional duplicate. The static constructor sets the QuestPDF
 * licence before any document is built.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Models;

namespace IxsaRio.App.Services;

public static partial class InvoicePdfGenerator
{
    /// <summary>
    /// A static constructor runs before the first access to any member, so the licence is set
    /// before Generate or GenerateReceipt reaches Document.Create.
    /// </summary>
    static InvoicePdfGenerator() => QuestPDF.Settings.License = LicenseType.Community;

    /// <summary>
    /// Matching is exact and case-sensitive, and any unlisted name, including the default
    /// "ClassicTaxInvoice", maps to "Standard". InvoicePage's switch has no DualCopy or HalfPage
    /// case, so those two templates must be routed in Generate before InvoicePage is reached.
    /// </summary>
    private static string GetLayout(string template) => template switch {
        "MinimalInvoice"   => "Minimal",
        "BoxedInvoice"     => "Boxed",
        "CompactInvoice"   => "Compact",
        "DualCopyInvoice"  => "DualCopy",
        "HalfPageInvoice"  => "HalfPage",
        _                  => "Standard"
    };

    /// <summary>
    /// Only these two names change the heading; every other template, whatever its layout, is
    /// headed TAX INVOICE.
    /// </summary>
    private static string GetDocLabel(string template) => template switch {
        "BillOfSupply" => "BILL OF SUPPLY",
        "EChallan"     => "DELIVERY CHALLAN",
        _              => "TAX INVOICE"
    };

    /// <summary>
    /// Returns false only for the delivery-challan and bill-of-supply templates and true for every
    /// other name.
    /// </summary>
    private static bool ShowGST(string template) =>
        template != "EChallan" && template != "BillOfSupply";

    /// <summary>
    /// copies is passed only to the dual-copy and half-page builders, and printDuplicate is read
    /// only on the per-page path. Returns the full path of the written file.
    /// </summary>
    public static string Generate(SalesInvoice invoice, Company company,
        string template = "ClassicTaxInvoice", bool printDuplicate = false, int copies = 2)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "IxsaRio", "Invoices");
        Directory.CreateDirectory(folder);
        // Slashes in the invoice number become underscores so they are not read as folders, e.g.
        // "A/1" gives "A_1_<timestamp>.pdf". The seconds-precision timestamp keeps repeated
        // exports of one invoice from overwriting each other unless they fall in the same second.
        var path = Path.Combine(folder, $"{invoice.InvoiceNumber.Replace("/","_")}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");

        if (template == "DualCopyInvoice")
            Document.Create(c => c.Page(p => DualCopyPage(p, invoice, company, template, copies))).GeneratePdf(path);
        else if (template == "HalfPageInvoice")
            Document.Create(c => c.Page(p => HalfPageCopyPage(p, invoice, company, template, copies))).GeneratePdf(path);
        else
            Document.Create(c => {
                // The ORIGINAL page is added first, so a requested duplicate becomes the second
                // page of the same PDF with identical content.
                c.Page(p => InvoicePage(p, invoice, company, template, "ORIGINAL"));
                if (printDuplicate)
                    c.Page(p => InvoicePage(p, invoice, company, template, "DUPLICATE COPY"));
            }).GeneratePdf(path);
        return path;
    }

    /// <summary>
    /// UseShellExecute must be true so the PDF path is opened by its associated application instead
    /// of being launched as an executable.
    /// </summary>
    public static void GenerateAndOpen(SalesInvoice invoice, Company company,
        string template = "ClassicTaxInvoice", bool printDuplicate = false, int copies = 2)
        => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Generate(invoice, company, template, printDuplicate, copies)) { UseShellExecute = true });

    public static string GenerateReceipt(PaymentIn payment, Company company,
        string template = "ClassicTaxInvoice")
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "IxsaRio", "Receipts");
        Directory.CreateDirectory(folder);
        // When ReceiptNumber is null, "R" plus the payment Id is used, so Id 42 gives
        // "RCPT_R42_<timestamp>.pdf".
        var fileName = $"RCPT_{(payment.ReceiptNumber ?? "R" + payment.Id).Replace("/",  "_")}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
        var path     = Path.Combine(folder, fileName);

        Document.Create(c => {
            c.Page(p => ReceiptPage(p, payment, company, template));
        }).GeneratePdf(path);
        return path;
    }

    public static void GenerateAndOpenReceipt(PaymentIn payment, Company company,
        string template = "ClassicTaxInvoice")
        => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GenerateReceipt(payment, company, template)) { UseShellExecute = true });

    /// <summary>
    /// All invoice layouts share the A4 size, margins and base text style set here; the layout
    /// builders only override text locally.
    /// </summary>
    private static void InvoicePage(PageDescriptor page, SalesInvoice invoice, Company company,
        string template, string copyLabel)
    {
        page.Size(PageSizes.A4);
        page.MarginHorizontal(40); page.MarginTop(30); page.MarginBottom(24);
        page.DefaultTextStyle(x => x.FontSize(9).FontFamily("Arial").FontColor("#111111"));

        // Minimal, Compact and Standard share SharedFooter, while Boxed uses its own BoxFooter.
        switch (GetLayout(template)) {
            case "Minimal":
                page.Header().Element(c => MinHeader(c, invoice, company, template, copyLabel));
                page.Content().PaddingTop(8).Element(c => MinContent(c, invoice, template));
                page.Footer().Element(c => SharedFooter(c, company));
                break;
            case "Boxed":
                page.Header().Element(c => BoxHeader(c, invoice, company, template, copyLabel));
                page.Content().PaddingTop(6).Element(c => BoxContent(c, invoice, template));
                page.Footer().Element(c => BoxFooter(c, company));
                break;
            case "Compact":
                page.Header().Element(c => CmpHeader(c, invoice, company, template, copyLabel));
                page.Content().PaddingTop(6).Element(c => CmpContent(c, invoice, template));
                page.Footer().Element(c => SharedFooter(c, company));
                break;
            default: // Standard
                page.Header().Element(c => StdHeader(c, invoice, company, template, copyLabel));
                page.Content().PaddingTop(8).Element(c => StdContent(c, invoice, template));
                page.Footer().Element(c => SharedFooter(c, company));
                break;
        }
    }

    /// <summary>
    /// Receipts fill only the content slot and have no header or footer. They use the same
    /// template-to-layout mapping as invoices.
    /// </summary>
    private static void ReceiptPage(PageDescriptor page, PaymentIn payment, Company company, string template)
    {
        page.Size(PageSizes.A4);
        page.MarginHorizontal(40); page.MarginTop(30); page.MarginBottom(24);
        page.DefaultTextStyle(x => x.FontSize(9).FontFamily("Arial").FontColor("#111111"));
        switch (GetLayout(template)) {
            case "Minimal":  page.Content().Element(c => MinReceipt(c, payment, company)); break;
            case "Boxed":    page.Content().Element(c => BoxReceipt(c, payment, company)); break;
            case "Compact":  page.Content().Element(c => CmpReceipt(c, payment, company)); break;
            default:         page.Content().Element(c => StdReceipt(c, payment, company)); break;
        }
    }

    // ══════════════════════════════════════════════════════════════════════════
    // STANDARD LAYOUT
    // ══════════════════════════════════════════════════════════════════════════
    private static void StdHeader(IContainer c, SalesInvoice inv, Company co, string template, string copyLabel)
    {
        // Lays out three blocks in order: a row with the logo, company details and document-label
        // box; a rule; then customer and address columns between two rules.
        c.Column(col =>
        {
            col.Item().Row(r =>
            {
                r.ConstantItem(68).PaddingRight(8).AlignMiddle().Column(logo =>
                {
                    // A null Logo makes the lifted comparison false, so a placeholder is drawn
                    // instead. It shows the company name's first letter, or "Y" when the name is
                    // empty.
                    if (co.Logo?.Length > 0) logo.Item().MaxHeight(58).MaxWidth(62).Image(co.Logo).FitArea();
                    else logo.Item().Width(54).Height(54).Border(1).BorderColor("#DDDDDD").AlignCenter().AlignMiddle().Text(co.CompanyName.Length > 0 ? co.CompanyName[0].ToString() : "Y").FontSize(24).Bold().FontColor("#BBBBBB");
                });

                r.RelativeItem().Column(left =>
                {
                    left.Item().Text(co.CompanyName).Bold().FontSize(15);
                    if (!string.IsNullOrEmpty(co.AddressLine1)) left.Item().Text(co.AddressLine1).FontSize(8);
                    if (!string.IsNullOrEmpty(co.AddressLine2)) left.Item().Text(co.AddressLine2).FontSize(8);
                    // Only City is tested, so empty State or PinCode still print their separators,
                    // e.g. "Pune,  - ".
                    if (!string.IsNullOrEmpty(co.City))         left.Item().Text($"{co.City}, {co.State} - {co.PinCode}").FontSize(8);
                    // The line is gated on Phone alone, so an empty Email still leaves a trailing
                    // "  |  ".
                    if (!string.IsNullOrEmpty(co.Phone))        left.Item().Text("Ph: " + co.Phone + "  |  " + co.Email).FontSize(8);
                    if (!string.IsNullOrEmpty(co.GSTIN))        left.Item().PaddingTop(3).Text("GSTIN: " + co.GSTIN).FontSize(8).Bold();
                    if (!string.IsNullOrEmpty(co.PAN))          left.Item().Text("PAN: " + co.PAN).FontSize(8);
                });

                r.ConstantItem(195).Column(right =>
                {
                    right.Item().Border(1).BorderColor("#1565C0")
                        .PaddingVertical(5).PaddingHorizontal(8)
                        .AlignCenter().Text(GetDocLabel(template))
                        .Bold().FontSize(13).FontColor("#1565C0");
                    // Passing an empty copy label hides the bracketed marker entirely.
                    if (!string.IsNullOrEmpty(copyLabel))
                        right.Item().PaddingTop(2).AlignRight().Text("[ " + copyLabel + " ]").FontSize(7).FontColor("#888888");
                    right.Item().Height(5);
                    MBox(right, "Invoice No.", inv.InvoiceNumber ?? "---");
                    MBox(right, "Invoice Date", inv.InvoiceDate.ToString("dd/MM/yyyy"));
                    if (inv.DueDate.HasValue) MBox(right, "Due Date", inv.DueDate.Value.ToString("dd/MM/yyyy"));
                    // Falls back to the company's own state, then to "---" when both are null.
                    MBox(right, "Place of Supply", inv.PlaceOfSupply ?? co.State ?? "---");
                    MBox(right, "Type", inv.IsInterState ? "Inter-State (IGST)" : "Intra-State");
                });
            });

            col.Item().Height(8);
            col.Item().BorderTop(1).BorderColor("#AAAAAA");

            col.Item().Row(pr =>
            {
                pr.RelativeItem().PaddingVertical(6).PaddingRight(8).Column(bt =>
                {
                    bt.Item().Text("Issued To").FontSize(7.5f).Bold().FontColor("#666666");
                    // The property pattern matches only a non-null Customer; without one, the
                    // column shows only its caption.
                    if (inv.Customer is { } cu)
                    {
                        bt.Item().PaddingTop(2).Text(cu.Name).FontSize(10).Bold();
                        if (!string.IsNullOrEmpty(cu.GSTIN)) bt.Item().Text("GSTIN: " + cu.GSTIN).FontSize(8);
                        if (!string.IsNullOrEmpty(cu.Phone))  bt.Item().Text("Ph: "   + cu.Phone).FontSize(8);
                    }
                });
                // A 1-point constant-width grey column acts as the vertical divider between the
                // two customer blocks.
                pr.ConstantItem(1).Background("#CCCCCC");
                pr.RelativeItem().PaddingVertical(6).PaddingLeft(8).Column(ba =>
                {
                    ba.Item().Text("Billing & Shipping Address").FontSize(7.5f).Bold().FontColor("#666666");
                    if (inv.Customer is { } cu)
                    {
                        ba.Item().PaddingTop(2).Text(cu.Name).FontSize(9).Bold();
                        if (!string.IsNullOrEmpty(cu.AddressLine1)) ba.Item().Text(cu.AddressLine1).FontSize(8);
                        if (!string.IsNullOrEmpty(cu.AddressLine2)) ba.Item().Text(cu.AddressLine2).FontSize(8);
                        if (!string.IsNullOrEmpty(cu.City))         ba.Item().Text($"{cu.City}, {cu.State} - {cu.PinCode}").FontSize(8);
                        if (!string.IsNullOrEmpty(cu.Email))        ba.Item().Text(cu.Email).FontSize(8);
                    }
                });
            });

            // This closing rule, with the spacer after it, separates the header from the page
            // content padding set in InvoicePage.
            col.Item().BorderTop(1).BorderColor("#AAAAAA");
            col.Item().Height(4);
        });
    }
}
