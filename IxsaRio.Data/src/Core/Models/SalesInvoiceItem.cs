/*
 * One line of a sales invoice, linked by SalesInvoiceId; product details are kept as text so saved
 * lines don't follow later product edits. Unlike purchase lines, it carries a cess rate and no
 * CreatedBy.
 */
namespace IxsaRio.Core.Models;

public class SalesInvoiceItem
{
    public int Id { get; set; }
    public int SalesInvoiceId { get; set; }
    public int ProductId { get; set; }
    public string? ProductName { get; set; }
    public string? HSNCode { get; set; }
    public string? Unit { get; set; }
    public decimal Quantity { get; set; }
    public decimal Rate { get; set; }
    public decimal DiscountPercent { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxableAmount { get; set; }
    /// <summary>A percentage such as 18, not a fraction.</summary>
    public decimal GSTRate { get; set; }
    public decimal CessRate { get; set; }
    public decimal CGSTAmount { get; set; }
    public decimal SGSTAmount { get; set; }
    public decimal IGSTAmount { get; set; }
    public decimal TotalAmount { get; set; }
}
