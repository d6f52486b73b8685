/*
 * A stored key and its value. Readers use a fallback when the key is missing or its value is null.
 */
namespace IxsaRio.Core.Models;

public class AppSetting
{
    public int Id { get; set; }
    public string Key { get; set; } = "";
    public string? Value { get; set; }
}
