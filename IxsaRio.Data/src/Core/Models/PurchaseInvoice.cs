/*
 * Purchase bill from one vendor, with its computed totals and payment state on the header and its
 * lines in Items. Rows with IsDeleted set drop out of every LINQ query through the context's
 * filter unless IgnoreQueryFilters is called.
 */
namespace IxsaRio.Core.Models;

public class PurchaseInvoice
{
    public int Id { get; set; }
    public string InvoiceNumber { get; set; } = "";
    public string? VendorInvoiceNumber { get; set; }
    public DateTime InvoiceDate { get; set; } = DateTime.Today;
    /// <summary>"Purchase" or "DebitNote"; the purchase form never sets it.</summary>
    public string InvoiceType { get; set; } = "Purchase";
    public int VendorId { get; set; }
    public Vendor? Vendor { get; set; }
    public bool IsInterState { get; set; }
    /// <summary>
    /// Plain text with no key to the FinancialYears table.
    /// </summary>
    public string? FinancialYear { get; set; }
    /// <summary>Sum of quantity × rate, before discount.</summary>
    public decimal SubTotal { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal TotalCGST { get; set; }
    public decimal TotalSGST { get; set; }
    public decimal TotalIGST { get; set; }
    public decimal TotalTax { get; set; }
    public decimal RoundOff { get; set; }
    public decimal GrandTotal { get; set; }
    public decimal AmountPaid { get; set; }
    public decimal BalanceDue { get; set; }
    /// <summary>"Paid", "Partial" or "Unpaid"; the purchase form sets it only on edit.</summary>
    public string PaymentStatus { get; set; } = "Unpaid";
    /// <summary>
    /// Starts empty so lines can be added before the first save; each line's required
    /// PurchaseInvoiceId means deleting the invoice row deletes its lines too, by EF Core's default
    /// for required keys.
    /// </summary>
    public ICollection<PurchaseInvoiceItem> Items { get; set; } = new List<PurchaseInvoiceItem>();
    public bool IsDeleted { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
