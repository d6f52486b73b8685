/*
 * The company profile. Sales code reads the first row, printing refuses to run without one, and
 * its StateCode decides whether a customer is out of state.
 */
namespace IxsaRio.Core.Models;

public class Company
{
    public int Id { get; set; }
    public string CompanyName { get; set; } = "";
    public string? GSTIN { get; set; }
    public string? PAN { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Website { get; set; }
    /// <summary>
    /// Starts new invoice numbers. When it is null, the prefix falls back to "YB".
    /// </summary>
    public string? InvoicePrefix { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? PinCode { get; set; }
    /// <summary>
    /// Compared with the customer's code after trimming, without regard to case. An empty code on
    /// either side counts as the same state.
    /// </summary>
    public string? StateCode { get; set; }
    public string? BankName { get; set; }
    public string? AccountNumber { get; set; }
    public string? IFSC { get; set; }
    public string? BranchName { get; set; }
    public string? TermsAndConditions { get; set; }
    public byte[]? Logo { get; set; }
    public byte[]? SignatureImage { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }
}
