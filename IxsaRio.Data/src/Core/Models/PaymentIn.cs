/*
 * A customer receipt, optionally tied to one sales invoice.
 */
namespace IxsaRio.Core.Models;

/// <summary>A receipt from a customer.</summary>
public class PaymentIn
{
    public int Id { get; set; }
    public string? ReceiptNumber { get; set; }
    public DateTime PaymentDate { get; set; } = DateTime.Today;
    public int CustomerId { get; set; }
    public Customer? Customer { get; set; }
    /// <summary>
    /// Null when the receipt stands alone. Deleting the invoice sets it back to null and keeps the
    /// receipt.
    /// </summary>
    public int? SalesInvoiceId { get; set; }
    public SalesInvoice? SalesInvoice { get; set; }
    public decimal Amount { get; set; }
    public string? PaymentMode { get; set; }
    public string? ReferenceNumber { get; set; }
    public string? Notes { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
