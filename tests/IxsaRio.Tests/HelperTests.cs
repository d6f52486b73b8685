/*
 * Checks the static helpers against fixed values: GST split and rounding, inter-state detection,
 * round-off to the rupee, GSTIN format and parts, and amounts written in Indian words.
 */
using IxsaRio.Core.Helpers;

namespace IxsaRio.Tests;

public class HelperTests
{
    [Fact]
    public void TaxSplitsHalfAndHalfWithinAStateAndAllIgstBetweenStatesWithCessOnTheTaxable()
    {
        // 18% of 1000 is 180, which splits into 90 CGST and 90 SGST; cess at 12% of the taxable
        // 1000 is 120.
        Assert.Equal((90m, 90m, 0m, 120m), GSTCalculator.CalculateTax(1000m, 18m, 12m, false));
        // Between states the whole 180 is IGST, and the cess stays 120.
        Assert.Equal((0m, 0m, 180m, 120m), GSTCalculator.CalculateTax(1000m, 18m, 12m, true));
        // 99.99 at 5% is 4.9995: each half rounds to paise.
        Assert.Equal((2.50m, 2.50m, 0m, 0m), GSTCalculator.CalculateTax(99.99m, 5m, 0m, false));
    }

    [Fact]
    public void InterStateOnlyWhenBothStateCodesAreKnownAndDiffer()
    {
        Assert.True(GSTCalculator.DetermineIsInterState("27", "29"));
        Assert.False(GSTCalculator.DetermineIsInterState("27", "27"));
        // A missing or blank state code counts as within the state.
        Assert.False(GSTCalculator.DetermineIsInterState(null, "29"));
        Assert.False(GSTCalculator.DetermineIsInterState("27", " "));
    }

    [Fact]
    public void RoundOffIsTheAdjustmentToTheNearestRupee()
    {
        // The round-off is the nearest rupee minus the amount: 1050 − 1049.60 gives 0.40, and 1049
        // − 1049.40 gives −0.40.
        Assert.Equal(0.40m, GSTCalculator.RoundOff(1049.60m));
        Assert.Equal(-0.40m, GSTCalculator.RoundOff(1049.40m));
        // Half a rupee rounds up to 1050, giving 0.50.
        Assert.Equal(0.50m, GSTCalculator.RoundOff(1049.50m));
    }

    [Fact]
    public void GstinFormatAndItsParts()
    {
        Assert.True(GSTINValidator.IsValid("27AAPFU0939F1ZV"));
        // Fourteen characters are one too few.
        Assert.False(GSTINValidator.IsValid("27AAPFU0939F1Z"));
        // The fourteenth character has to be Z.
        Assert.False(GSTINValidator.IsValid("27AAPFU0939F1XV"));
        // The state code has to be two digits.
        Assert.False(GSTINValidator.IsValid("2AAAPFU0939F1ZV"));
        // The PAN is the ten characters after the state code.
        Assert.Equal("AAPFU0939F", GSTINValidator.ExtractPAN("27AAPFU0939F1ZV"));
        Assert.Equal("27", GSTINValidator.ExtractStateCode("27AAPFU0939F1ZV"));
        Assert.Null(GSTINValidator.ExtractPAN(null));
        Assert.Null(GSTINValidator.ExtractStateCode(null));
    }

    /// <summary>
    /// 12345678 groups the Indian way as 1,23,45,678: one crore, twenty three lakh, forty five
    /// thousand, six hundred seventy eight.
    /// </summary>
    [Theory]
    [InlineData("1050", "Rupees One Thousand Fifty")]
    [InlineData("150000.50", "Rupees One Lakh Fifty Thousand and Fifty Paise")]
    [InlineData("12345678.05", "Rupees One Crore Twenty Three Lakh Forty Five Thousand Six Hundred Seventy Eight and Five Paise")]
    [InlineData("0", "Rupees Zero")]
    public void AmountsInIndianWords(string amount, string words) =>
        Assert.Equal(words, NumberToWords.ConvertToIndianWords(decimal.Parse(amount, System.Globalization.CultureInfo.InvariantCulture)));
}
