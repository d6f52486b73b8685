namespace IxsaRio.Core.Models;

public class HSNCode
{
    public int Id { get; set; }
    public string Code { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>"HSN" for goods or "SAC" for services.</summary>
    public string Type { get; set; } = "HSN";
    public int? GSTSlabId { get; set; }
    public GSTSlab? GSTSlab { get; set; }
}
