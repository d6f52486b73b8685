/*
 * A financial year. New sales invoices take the active year's Name into their number and advance
 * its NextInvoiceNumber.
 */
namespace IxsaRio.Core.Models;

public class FinancialYear
{
    public int Id { get; set; }
    /// <summary>e.g. "2025-26".</summary>
    public string Name { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public bool IsActive { get; set; }
    // Document counters of this year.
    public int NextInvoiceNumber { get; set; } = 1;
    public int NextPurchaseNumber { get; set; } = 1;
    public int NextReceiptNumber { get; set; } = 1;
    public int NextVoucherNumber { get; set; } = 1;
}
