/*
 * A customer record. The sales form offers only active customers and filters them by name, code or
 * phone. Their StateCode is compared with the company's to split GST, and a non-empty State is
 * saved as an invoice's place of supply.
 */
namespace IxsaRio.Core.Models;

public class Customer
{
    public int Id { get; set; }
    public string? CustomerCode { get; set; }
    public string Name { get; set; } = "";
    public string? CompanyName { get; set; }
    public string? ContactPerson { get; set; }
    /// <summary>
    /// Non-nullable, and the customer filter matches it exactly as typed.
    /// </summary>
    public string Phone { get; set; } = "";
    public string? Email { get; set; }
    public string? GSTIN { get; set; }
    public string? PAN { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? PinCode { get; set; }
    public string? StateCode { get; set; }
    /// <summary>Positive means the customer owes us.</summary>
    public decimal OpeningBalance { get; set; }
    public decimal CreditLimit { get; set; }
    /// <summary>"B2B" or "B2C".</summary>
    public string CustomerType { get; set; } = "";
    // The list shows only active rows and new customers are created without setting this.
    public bool IsActive { get; set; } = true;
    public bool IsDeleted { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }
}
