using System.Text.RegularExpressions;

namespace IxsaRio.Core.Helpers;

public static class GSTINValidator
{
    // 2-digit state code, a PAN (5 letters, 4 digits, a letter), the entity number, 'Z' and a
    // check character.
    private static readonly Regex Format = new("^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z][1-9A-Z]Z[0-9A-Z]$");

    public static bool IsValid(string gstin) => Format.IsMatch(gstin.Trim());

    /// <summary>The PAN is characters 3 to 12 of a GSTIN.</summary>
    public static string? ExtractPAN(string? gstin) =>
        gstin is { Length: >= 12 } ? gstin.Substring(2, 10) : null;

    /// <summary>The state code is the first two characters of a GSTIN.</summary>
    public static string? ExtractStateCode(string? gstin) =>
        gstin is { Length: >= 2 } ? gstin.Substring(0, 2) : null;
}
