namespace IxsaRio.App.Views.Reports;

/// <summary>
/// One line of a customer or vendor ledger. The grid and the CSV and PDF exports take their
/// columns from these properties in this order.
/// </summary>
public class LedgerRow
{
    public DateTime Date { get; set; }
    public string Type { get; set; } = "";
    public string? Reference { get; set; }
    public string Particulars { get; set; } = "";
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public decimal Balance { get; set; }
}
