using IxsaRio.App.Views.Sales;

namespace IxsaRio.Tests;

/// <summary>The item row that the sales and purchase forms both rest on.</summary>
public class InvoiceItemRowTests
{
    [Fact]
    public void DiscountIsRoundedBeforeTaxAndCessAreAddedToTheTotal()
    {
        var row = new InvoiceItemRow { GSTRate = 18, CessRate = 12, Rate = 33.33m, DiscountPercent = 10 };
        var changed = new List<string?>();
        row.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        row.Quantity = 3;

        Assert.Equal((10.00m, 89.99m), (row.DiscountAmount, row.TaxableAmount));
        // 89.99 at 18%: 8.0991 each way rounds to 8.10; cess 12% is 10.7988, 10.80.
        Assert.Equal((8.10m, 8.10m, 0m), (row.CGSTAmount, row.SGSTAmount, row.IGSTAmount));
        Assert.Equal(27.00m, row.TaxAmount);
        Assert.Equal(116.99m, row.TotalAmount);
        // A grid bound to any derived amount hears that it changed.
        Assert.Subset(changed.ToHashSet(), new HashSet<string?> { "DiscountAmount", "TaxableAmount", "CGSTAmount", "SGSTAmount", "IGSTAmount", "TaxAmount", "TotalAmount" });
    }

    [Fact]
    public void AnInterStateRowTakesAllTheTaxAsIgstOnceRecalculated()
    {
        var row = new InvoiceItemRow { GSTRate = 18, Rate = 100 };
        row.Quantity = 2;
        row.IsInterState = true;
        row.Recalculate();

        Assert.Equal((0m, 0m, 36m), (row.CGSTAmount, row.SGSTAmount, row.IGSTAmount));
        Assert.Equal(236m, row.TotalAmount);
    }
}
