/*
 * Outgoing payment to a vendor, optionally against one purchase invoice; deleting that invoice row
 * clears PurchaseInvoiceId instead of removing the payment.
 */
namespace IxsaRio.Core.Models;

/// <summary>A payment made to a vendor.</summary>
public class PaymentOut
{
    public int Id { get; set; }
    public string VoucherNumber { get; set; } = "";
    public DateTime PaymentDate { get; set; } = DateTime.Today;
    public int VendorId { get; set; }
    public Vendor? Vendor { get; set; }
    public int? PurchaseInvoiceId { get; set; }
    /// <summary>
    /// Loads as null when the linked invoice is soft-deleted, because the context's query filter on
    /// purchase invoices also applies to navigations and Include.
    /// </summary>
    public PurchaseInvoice? PurchaseInvoice { get; set; }
    public decimal Amount { get; set; }
    public string? PaymentMode { get; set; }
    public string? ReferenceNumber { get; set; }
    public string? Notes { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
