using System.ComponentModel.DataAnnotations.Schema;

namespace IxsaRio.Core.Models;

public class GSTSlab
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>The GST percentage, e.g. 18.</summary>
    public decimal Rate { get; set; }
    public decimal CessRate { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;

    // CGST and SGST each take half of the rate and IGST takes all of it.
    [NotMapped] public decimal CGST => Rate / 2;
    [NotMapped] public decimal SGST => Rate / 2;
    [NotMapped] public decimal IGST => Rate;
}
