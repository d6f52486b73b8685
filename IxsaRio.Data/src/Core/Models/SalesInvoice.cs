/*
 * Sales document for an optional customer, laid out like a purchase invoice as a header with
 * lines, but adding cess, place of supply and an e-way bill number. Soft-deleted rows vanish from
 * LINQ queries through the context's filter, and incoming payments that point here are unlinked,
 * not removed, when the row itself is deleted.
 */
namespace IxsaRio.Core.Models;

public class SalesInvoice
{
    public int Id { get; set; }
    public string InvoiceNumber { get; set; } = "";
    public DateTime InvoiceDate { get; set; } = DateTime.Today;
    public DateTime? DueDate { get; set; }
    /// <summary>"TaxInvoice", "Estimate" or "CreditNote".</summary>
    public string InvoiceType { get; set; } = "TaxInvoice";
    /// <summary>
    /// Null leaves the invoice with no customer record attached.
    /// </summary>
    public int? CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public bool IsInterState { get; set; }
    public string? PlaceOfSupply { get; set; }
    public string? FinancialYear { get; set; }
    /// <summary>Sum of quantity × rate, before discount.</summary>
    public decimal SubTotal { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal TotalCGST { get; set; }
    public decimal TotalSGST { get; set; }
    public decimal TotalIGST { get; set; }
    public decimal TotalCess { get; set; }
    public decimal RoundOff { get; set; }
    public decimal GrandTotal { get; set; }
    public decimal AmountPaid { get; set; }
    public decimal BalanceDue { get; set; }
    /// <summary>"Paid", "Partial" or "Unpaid".</summary>
    public string PaymentStatus { get; set; } = "Unpaid";
    public string? Notes { get; set; }
    public string? EWayBillNumber { get; set; }
    /// <summary>
    /// Empty at construction so lines can be added before saving; SalesInvoiceId on each line is
    /// required, so deleting the invoice row deletes its lines as well.
    /// </summary>
    public ICollection<SalesInvoiceItem> Items { get; set; } = new List<SalesInvoiceItem>();
    public bool IsDeleted { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
