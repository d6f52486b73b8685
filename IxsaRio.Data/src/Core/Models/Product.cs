namespace IxsaRio.Core.Models;

public class Product
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? ItemCode { get; set; }
    public string? Barcode { get; set; }
    // Nullable so that deleting a slab unlinks its products instead of deleting them.
    public int? GSTSlabId { get; set; }
    public GSTSlab? GSTSlab { get; set; }
    public int? HSNCodeId { get; set; }
    public HSNCode? HSNCode { get; set; }
    public int? UnitId { get; set; }
    public UnitOfMeasurement? Unit { get; set; }
    public int? CategoryId { get; set; }
    public Category? Category { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    public decimal OpeningStock { get; set; }
    public decimal CurrentStock { get; set; }
    public decimal LowStockThreshold { get; set; }
    public decimal DefaultDiscount { get; set; }
    // The list shows only active rows and new products are created without setting this.
    public bool IsActive { get; set; } = true;
    public bool IsDeleted { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }
}
