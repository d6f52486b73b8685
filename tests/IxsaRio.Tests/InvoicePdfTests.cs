/*
 * Builds a fixed seller and an invoice with a chosen number of items, runs InvoicePdfGenerator on
 * it, then reads the written PDF back with PdfPig and looks for expected text on the pages. Page
 * text and expected strings both have all white space removed, so a match does not depend on where
 * the layout breaks lines or spaces columns. One theory covers each template's table header, and
 * separate facts cover the half-page tax columns, the duplicate copy, page overflow and receipts.
 */
using System.Globalization;
using IxsaRio.App.Services;
using IxsaRio.Core.Helpers;
using IxsaRio.Core.Models;
using UglyToad.PdfPig;

namespace IxsaRio.Tests;

public class InvoicePdfTests
{
    private static Company MakeCompany() => new()
    {
        CompanyName = "Shree Ganesh Traders", AddressLine1 = "12 MG Road", City = "Pune", State = "Maharashtra",
        PinCode = "411001", StateCode = "27", Phone = "9822012345", Email = "sales@ganesh.example",
        GSTIN = "27AAPFU0939F1ZV", PAN = "AAPFU0939F", BankName = "State Bank", AccountNumber = "30012345678",
        IFSC = "SBIN0000456", BranchName = "Camp", TermsAndConditions = "Goods once sold will not be taken back."
    };

    private static SalesInvoice MakeInvoice(int itemCount)
    {
        var invoice = new SalesInvoice
        {
            Id = 7, InvoiceNumber = "SGT/2025-26/0042", InvoiceDate = new DateTime(2025, 11, 3), InvoiceType = "TaxInvoice",
            Customer = new Customer { Name = "Kaveri Stores", Phone = "9000011111", GSTIN = "27AAACK1234L1Z5", AddressLine1 = "4 Station Road", City = "Satara", State = "Maharashtra" },
            Notes = "Deliver before noon", PaymentStatus = "Unpaid"
        };
        for (var i = 1; i <= itemCount; i++)
        {
            // Taxable is Rate times Quantity: for i = 3 that is 100 × 3 = 300. The item's
            // TotalAmount adds the three returned tax parts to it.
            var taxable = 100m * i;
            var (cgst, sgst, igst, _) = GSTCalculator.CalculateTax(taxable, 18, 0, false);
            invoice.Items.Add(new SalesInvoiceItem { ProductName = $"Product{i:D2}", HSNCode = "9608", Quantity = i, Unit = "PCS", Rate = 100, GSTRate = 18, TaxableAmount = taxable, CGSTAmount = cgst, SGSTAmount = sgst, TotalAmount = taxable + cgst + sgst + igst });
        }
        // For three items, SubTotal and TaxableAmount are both 100 + 200 + 300 = 600.
        invoice.SubTotal = invoice.TaxableAmount = invoice.Items.Sum(i => i.TaxableAmount);
        // TotalCGST and TotalSGST are both set from the sum of the items' CGST amounts.
        invoice.TotalCGST = invoice.TotalSGST = invoice.Items.Sum(i => i.CGSTAmount);
        // The sum before round-off; GrandTotal and BalanceDue both add RoundOff to it.
        var sub = invoice.TaxableAmount + invoice.TotalCGST + invoice.TotalSGST;
        invoice.RoundOff = GSTCalculator.RoundOff(sub);
        invoice.GrandTotal = invoice.BalanceDue = sub + invoice.RoundOff;
        return invoice;
    }

    /// <summary>
    /// Each page's text in drawing order with the white space taken out, since wrapped lines lose
    /// the space they break at.
    /// </summary>
    private static List<string> ReadPages(string path)
    {
        using var pdf = PdfDocument.Open(path);
        return pdf.GetPages().Select(p => Squash(p.Text)).ToList();
    }

    /// <summary>
    /// Applied to page text and to expected text alike, so both sides compare without spaces or
    /// line breaks.
    /// </summary>
    private static string Squash(string text) => string.Concat(text.Where(c => !char.IsWhiteSpace(c)));

    /// <summary>
    /// Each expected string must appear somewhere on the squashed page, compared ordinally and
    /// ignoring case.
    /// </summary>
    private static void AssertPrints(string page, params IEnumerable<string> expected)
    {
        foreach (var text in expected) Assert.Contains(Squash(text), page, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Pairs each template name with the header labels its first page must show. CompactInvoice is
    /// checked for only three labels.
    /// </summary>
    public static TheoryData<string, string[]> Templates => new()
    {
        { "ClassicTaxInvoice", new[] { "S.No", "Item Description", "HSN", "Qty", "Unit", "Rate (Rs)", "Disc%", "Taxable (Rs)", "Tax%", "Amount (Rs)" } },
        { "MinimalInvoice", new[] { "S.No", "Description", "HSN", "Qty", "Unit", "Rate", "Disc%", "Taxable", "Tax%", "Amount" } },
        { "BoxedInvoice", new[] { "S.No", "Item Description", "HSN", "Qty", "Unit", "Rate (Rs)", "Disc%", "Taxable (Rs)", "Tax%", "Amount (Rs)" } },
        { "CompactInvoice", new[] { "S.No", "Item Description", "HSN" } },
        { "DualCopyInvoice", new[] { "S.No", "Item Description", "HSN", "Qty/Unit", "Rate (Rs)", "Taxable (Rs)", "Tax%", "Amount (Rs)" } },
        { "HalfPageInvoice", new[] { "Sr.No", "Product / Service", "HSN", "Qty", "Rate", "Taxable", "CGST%", "CGST Amt", "SGST%", "Total" } },
        { "BillOfSupply", new[] { "BILL OF SUPPLY", "S.No", "Item Description", "HSN", "Qty", "Unit", "Rate (Rs)", "Amount (Rs)" } },
        { "EChallan", new[] { "DELIVERY CHALLAN", "S.No", "Item Description", "HSN", "Qty", "Unit", "Rate (Rs)", "Amount (Rs)" } },
    };

    [Theory]
    [MemberData(nameof(Templates))]
    public void EachTemplatePrintsTheInvoiceItsItemsAndItsTotals(string template, string[] headerLabels)
    {
        var invoice = MakeInvoice(3);
        // The template is passed by name, so each row in Templates runs the same invoice through a
        // different layout.
        var path = InvoicePdfGenerator.Generate(invoice, MakeCompany(), template);

        // The PDF must land under the run's temporary data folder, which TestEnvironment sets
        // through XDG_DATA_HOME.
        Assert.StartsWith(Path.Combine(TestEnvironment.DataHome, "IxsaRio", "Invoices"), path);
        // Only the first page is read. The total is checked both as digits, formatted N2 in the
        // current culture, and in Indian-style words, followed by the template's header labels.
        AssertPrints(ReadPages(path)[0], [invoice.InvoiceNumber, "Kaveri Stores", "Product02", invoice.GrandTotal.ToString("N2", CultureInfo.CurrentCulture),
            NumberToWords.ConvertToIndianWords(invoice.GrandTotal), .. headerLabels]);
    }

    [Fact]
    public void HalfPageSplitsAFivePercentRateIntoCgstAndSgstColumns()
    {
        // Starts with no items, so the single rice line and the hand-set totals are the whole
        // invoice.
        var invoice = MakeInvoice(0);
        var (cgst, sgst, _, _) = GSTCalculator.CalculateTax(1000, 5, 0, false);
        invoice.Items.Add(new SalesInvoiceItem { ProductName = "Rice", Quantity = 10, Unit = "KG", Rate = 100, GSTRate = 5, TaxableAmount = 1000, CGSTAmount = cgst, SGSTAmount = sgst, TotalAmount = 1050 });
        invoice.SubTotal = 1000; invoice.TotalCGST = cgst; invoice.TotalSGST = sgst; invoice.GrandTotal = 1050;

        var page = ReadPages(InvoicePdfGenerator.Generate(invoice, MakeCompany(), "HalfPageInvoice"))[0];
        string N2(decimal value) => value.ToString("N2", CultureInfo.CurrentCulture);
        // Taxable value, then CGST rate and amount, then SGST rate and amount, in each copy's row.
        AssertPrints(page, "SGST Amt", $"{N2(1000)}{2.5m}{N2(cgst)}{2.5m}{N2(sgst)}{N2(1050)}");
        // Unlike AssertPrints, this check is case-sensitive and uses the squashed page.
        Assert.DoesNotContain("MSME", page);
    }

    [Fact]
    public void DuplicateCopyAddsAPage()
    {
        var path = InvoicePdfGenerator.Generate(MakeInvoice(2), MakeCompany(), "MinimalInvoice", printDuplicate: true);
        var pages = ReadPages(path);
        // Two items fit on one page, so the duplicate copy accounts for the only extra page.
        Assert.Equal(2, pages.Count);
        AssertPrints(pages[0], "ORIGINAL");
        AssertPrints(pages[1], "DUPLICATE COPY", "Product02");
    }

    [Fact]
    public void SixtyItemsRunOverPagesWithThePageAndTableHeadersOnEach()
    {
        var path = InvoicePdfGenerator.Generate(MakeInvoice(60), MakeCompany(), "ClassicTaxInvoice");
        var pages = ReadPages(path);
        // Pages without any product name, such as a totals-only last page, are left out of the
        // table-header check.
        var itemPages = pages.Where(p => p.Contains("Product")).ToList();
        Assert.True(itemPages.Count > 1);
        // The invoice number must be repeated on every page, not only the first.
        Assert.All(pages, page => AssertPrints(page, "SGT/2025-26/0042"));
        Assert.All(itemPages, page => AssertPrints(page, "Item Description", "Taxable (Rs)"));
        // The two-digit names (Product01 to Product60) keep one name from being found inside
        // another, as Product1 would be inside Product10.
        AssertPrints(string.Concat(pages), Enumerable.Range(1, 60).Select(i => $"Product{i:D2}"));
        // Ignoring case, this also matches "Total".
        AssertPrints(pages[^1], "TOTAL");
    }

    [Fact]
    public void ReceiptPrintsThePaymentInWords()
    {
        // The receipt amount is set independently of the attached invoice's total, and Customer
        // and SalesInvoice come from two separate MakeInvoice calls.
        var payment = new PaymentIn
        {
            Id = 3, ReceiptNumber = "SGT/R/2025-26/0003", PaymentDate = new DateTime(2025, 11, 5), Amount = 1534.50m,
            PaymentMode = "UPI", ReferenceNumber = "UTR998877", Customer = MakeInvoice(1).Customer, SalesInvoice = MakeInvoice(1)
        };
        var path = InvoicePdfGenerator.GenerateReceipt(payment, MakeCompany());
        // Assert.Single also requires that the receipt fits on exactly one page.
        AssertPrints(Assert.Single(ReadPages(path)), "SGT/R/2025-26/0003", "Kaveri Stores", 1534.50m.ToString("N2", CultureInfo.CurrentCulture),
            "UTR998877", NumberToWords.ConvertToIndianWords(1534.50m));
    }
}
