/*
 * Counting unit for products; the context seeds eight, with Ids 1 to 8.
 */
namespace IxsaRio.Core.Models;

public class UnitOfMeasurement
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string ShortName { get; set; } = "";
}
