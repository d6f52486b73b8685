namespace IxsaRio.Core.Models;

public class StockMovement
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    /// <summary>e.g. "PurchaseIn".</summary>
    public string MovementType { get; set; } = "";
    /// <summary>Signed: the amount added to the product's stock.</summary>
    public decimal Quantity { get; set; }
    public decimal BalanceAfter { get; set; }
    /// <summary>e.g. "PurchaseInvoice".</summary>
    public string? ReferenceType { get; set; }
    public int? ReferenceId { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
