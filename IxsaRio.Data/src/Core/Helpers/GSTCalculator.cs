namespace IxsaRio.Core.Helpers;

public static class GSTCalculator
{
    /// <summary>
    /// Splits the tax on a taxable amount: within a state CGST and SGST each take half of the
    /// rate, between states IGST takes all of it. Cess is charged on the taxable amount at its
    /// own rate. Every share is rounded to paise.
    /// </summary>
    public static (decimal cgst, decimal sgst, decimal igst, decimal cess) CalculateTax(
        decimal taxableAmount, decimal gstRate, decimal cessRate, bool isInterState)
    {
        var cess = Paise(taxableAmount * cessRate / 100);
        if (isInterState)
            return (0, 0, Paise(taxableAmount * gstRate / 100), cess);
        var half = Paise(taxableAmount * gstRate / 200);
        return (half, half, 0, cess);
    }

    /// <summary>
    /// A missing state code on either side counts as the same state.
    /// </summary>
    public static bool DetermineIsInterState(string? companyStateCode, string? partyStateCode)
    {
        if (string.IsNullOrWhiteSpace(companyStateCode) || string.IsNullOrWhiteSpace(partyStateCode))
            return false;
        return !string.Equals(companyStateCode.Trim(), partyStateCode.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The adjustment that brings the amount to the nearest rupee: 1049.60 gives 0.40 and
    /// 1049.40 gives -0.40.
    /// </summary>
    public static decimal RoundOff(decimal amount) =>
        Math.Round(amount, 0, MidpointRounding.AwayFromZero) - amount;

    private static decimal Paise(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
