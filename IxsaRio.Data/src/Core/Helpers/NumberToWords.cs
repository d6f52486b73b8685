/*
 * Spells out an amount in rupees and paise on the Indian scale, recursing from crores down through
 * lakhs, thousands and hundreds to the Ones and Tens tables.
 */
namespace IxsaRio.Core.Helpers;

public static class NumberToWords
{
    private static readonly string[] Ones =
    {
        "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten",
        "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen"
    };

    private static readonly string[] Tens =
        { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

    /// <summary>
    /// Rupees and paise in words by the Indian system of lakhs and crores, e.g. 150000.50 gives
    /// "Rupees One Lakh Fifty Thousand and Fifty Paise". No "Only" is appended.
    /// </summary>
    public static string ConvertToIndianWords(decimal amount)
    {
        // The amount is rounded to paise and made positive, and the sign comes back as "Minus".
        // Zero gives "Rupees Zero".
        var value = Math.Round(Math.Abs(amount), 2, MidpointRounding.AwayFromZero);
        var rupees = (long)Math.Floor(value);
        // Example: 150000.50 gives 150000 rupees and 50 paise.
        var paise = (int)((value - rupees) * 100);
        var words = "Rupees " + Words(rupees);
        if (paise > 0) words += " and " + Words(paise) + " Paise";
        return amount < 0 ? "Minus " + words : words;
    }

    private static string Words(long n)
    {
        if (n < 20) return Ones[n];
        if (n < 100) return Tens[n / 10] + (n % 10 > 0 ? " " + Ones[n % 10] : "");
        if (n < 1000) return Part(n, 100, "Hundred");
        if (n < 100000) return Part(n, 1000, "Thousand");
        if (n < 10000000) return Part(n, 100000, "Lakh");
        // Amounts of a crore or more recurse on the crore count, so 250000000 gives "Twenty Five
        // Crore".
        return Part(n, 10000000, "Crore");
    }

    private static string Part(long n, long unit, string name) =>
        Words(n / unit) + " " + name + (n % unit > 0 ? " " + Words(n % unit) : "");
}
