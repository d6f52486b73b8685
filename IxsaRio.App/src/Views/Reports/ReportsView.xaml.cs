/*
 * Builds business reports from the database for a chosen report type and date range, shows them in
 * one DataGrid with up to three summary tiles, and exports the rows on screen to CSV or PDF.
 * OnGenerate reads the report type and the dates, clears the previous result, opens one database
 * context and passes it to the loader picked by the report's display text. Most loaders project
 * their rows, set the grid's ItemsSource and call UpdateSummary. The fields _currentReportTitle
 * and _currentReportPeriod are set during generation and read later by both export handlers, so an
 * export always describes the last report generated. Sales and purchase totals go through
 * SalesSign and PurchaseSign so that credit notes, debit notes and estimates are weighted the same
 * way in every report.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using IxsaRio.Core.Models;
using IxsaRio.Data;

namespace IxsaRio.App.Views.Reports;

public partial class ReportsView : UserControl
{
    /// <summary>
    /// Sets the default date range to the current month so far. Filling the ledger dropdowns waits
    /// for Loaded, so each time the control is loaded the customer and vendor lists are read again.
    /// </summary>
    public ReportsView()
    {
        InitializeComponent();
        // The From date is the first day of today's month, so on the 15th the range covers the 1st
        // to the 15th.
        FromDate.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        ToDate.SelectedDate   = DateTime.Today;
        Loaded += (_, _) => PopulateLedgerDropdowns();
    }

    /// <summary>
    /// Loads every customer and every vendor, sorted by name, into the two ledger pickers. ToList
    /// materializes both lists before the context is disposed at the end of the method. The ledger
    /// loaders later read SelectedValue as an int id.
    /// </summary>
    private void PopulateLedgerDropdowns()
    {
        using var db = new IxsaRioDbContext();
        var customers = db.Customers.OrderBy(c => c.Name).ToList();
        var vendors   = db.Vendors.OrderBy(v => v.Name).ToList();
        CustomerCombo.ItemsSource = customers;
        VendorCombo.ItemsSource   = vendors;
    }

    /// <summary>
    /// Shows the customer picker only for "Customer Ledger" and the vendor picker only for "Vendor
    /// Ledger". Every other report type hides both pickers.
    /// </summary>
    private void OnReportTypeChanged(object sender, SelectionChangedEventArgs e)
    {
        // The handler can run before the named panels have been assigned, so it does nothing until
        // both panels exist.
        if (CustomerPickerPanel == null || VendorPickerPanel == null) return;
        if (ReportTypeCombo.SelectedItem is not ComboBoxItem item) return;
        // The match uses the item's display text, so these strings must equal the combo item
        // labels exactly.
        var txt = item.Content?.ToString() ?? "";
        CustomerPickerPanel.Visibility = txt == "Customer Ledger" ? Visibility.Visible : Visibility.Collapsed;
        VendorPickerPanel.Visibility   = txt == "Vendor Ledger"   ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Title shown in the PDF header and used for the export file name. OnGenerate sets it to the
    /// report type, and the ledger loaders then add the party name and GSTIN.
    /// </summary>
    private string _currentReportTitle = "";
    /// <summary>
    /// Formatted date range, shown as the "Period" line in the PDF header.
    /// </summary>
    private string _currentReportPeriod = "";

    /// <summary>
    /// Generates the selected report. The order matters: the title and grid are reset first, then
    /// one loader fills them, and only then is the row count read.
    /// </summary>
    private void OnGenerate(object sender, RoutedEventArgs e)
    {
        if (ReportTypeCombo.SelectedItem is not ComboBoxItem item) return;
        var reportType = item.Content?.ToString() ?? "";
        // When no From date is picked, the range starts on 1 January of the current year.
        var from = FromDate.SelectedDate ?? new DateTime(DateTime.Today.Year, 1, 1);
        // The To date is stretched to the last second of its day so that records timestamped
        // during that day still pass the "<= to" filters. For example, a To date of the 31st
        // becomes the 31st at 23:59:59.
        var to   = (ToDate.SelectedDate ?? DateTime.Today).Date.AddDays(1).AddSeconds(-1);
        _currentReportTitle = reportType;
        _currentReportPeriod = $"{from:dd-MMM-yyyy}  to  {to:dd-MMM-yyyy}";
        ReportTitleText.Text = reportType;
        ReportSubtitleText.Text = _currentReportPeriod;
        // The previous result is cleared before loading. A ledger loader that returns early
        // because no party is selected therefore leaves an empty grid rather than stale rows.
        ReportCountText.Text = "";
        SummaryPanel.Children.Clear();
        ReportGrid.ItemsSource = null;

        try
        {
            // One context serves the whole loader and is disposed once the switch ends. Every
            // loader materializes its rows before returning.
            using var db = new IxsaRioDbContext();
            // Dispatch is by the display text. Text that matches no case loads nothing, so the
            // grid stays empty and the count shows "0 rows".
            switch (reportType)
            {
                case "Sales Register":        LoadSalesRegister(db, from, to); break;
                case "Purchase Register":     LoadPurchaseRegister(db, from, to); break;
                case "Day Book":              LoadDayBook(db, from, to); break;
                case "Stock Summary":         LoadStockSummary(db); break;
                case "Outstanding Receivables": LoadReceivables(db); break;
                case "Outstanding Payables":  LoadPayables(db); break;
                case "Customer Ledger":       LoadCustomerLedger(db, from, to); break;
                case "Vendor Ledger":         LoadVendorLedger(db, from, to); break;
                case "GSTR-1 Summary":        LoadGSTR1(db, from, to); break;
                case "GSTR-3B Summary":       LoadGSTR3B(db, from, to); break;
                case "Payment In Register":   LoadPaymentInRegister(db, from, to); break;
                case "Payment Out Register":  LoadPaymentOutRegister(db, from, to); break;
                case "Profit & Loss":         LoadProfitLoss(db, from, to); break;
            }
            // Counted after the loader runs, so the figure reflects whatever ItemsSource the
            // loader set, or 0 when none was set.
            ReportCountText.Text = $"{ReportGrid.Items.Count} rows";
        }
        catch (Exception ex)
        {
            // Any exception during loading, including a database error, is shown in a message box.
            // The grid keeps whatever had been set before the failure.
            MessageBox.Show("Error generating report:\n" + ex.Message, "Report Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // ── Day Book ──────────────────────────────────────────────────
    private void LoadDayBook(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // Every sales document in the range is included, estimates and credit notes among them.
        // The Type text is prefixed with "Sales — ", which SalesSign allows for by matching on the
        // end of the string.
        var sales = db.SalesInvoices.Include(i => i.Customer)
            .Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to)
            .Select(i => new { Date = i.InvoiceDate, Type = "Sales — " + i.InvoiceType, Reference = i.InvoiceNumber, Party = i.Customer == null ? "-" : i.Customer.Name, Amount = i.GrandTotal, PaymentStatus = i.PaymentStatus })
            .ToList();

        // Purchase documents in the range, with a missing vendor shown as "-".
        var purchases = db.PurchaseInvoices.Include(i => i.Vendor)
            .Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to)
            .Select(i => new { Date = i.InvoiceDate, Type = "Purchase", Reference = i.InvoiceNumber, Party = i.Vendor == null ? "-" : i.Vendor.Name, Amount = i.GrandTotal, PaymentStatus = i.PaymentStatus })
            .ToList();

        // Customer receipts in the range. They have no payment status, so "-" fills that column.
        var received = db.PaymentsIn.Include(p => p.Customer)
            .Where(p => p.PaymentDate >= from && p.PaymentDate <= to)
            .Select(p => new { Date = p.PaymentDate, Type = "Receipt", Reference = p.ReceiptNumber, Party = p.Customer == null ? "-" : p.Customer.Name, Amount = p.Amount, PaymentStatus = "-" })
            .ToList();

        // Vendor payments in the range, projected with the same property names as the other three
        // lists.
        var paidOut = db.PaymentsOut.Include(p => p.Vendor)
            .Where(p => p.PaymentDate >= from && p.PaymentDate <= to)
            .Select(p => new { Date = p.PaymentDate, Type = "Payment Out", Reference = p.VoucherNumber, Party = p.Vendor == null ? "-" : p.Vendor.Name, Amount = p.Amount, PaymentStatus = "-" })
            .ToList();

        // The four lists hold different anonymous types, so they are cast to object and sorted
        // through dynamic on Date and then Type. Entries on the same date are therefore ordered by
        // the text of their Type.
        var all = sales.Cast<object>()
            .Concat(purchases)
            .Concat(received)
            .Concat(paidOut)
            .OrderBy(x => ((dynamic)x).Date)
            .ThenBy(x => ((dynamic)x).Type)
            .ToList();

        // Columns are generated from the row properties. OnAutoGeneratingColumn turns their names
        // into headers.
        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = all;

        // Receipts and payments out count toward Entries only. The two totals cover invoices
        // alone, with credit notes taken off and estimates left out of the sales.
        var totalInflow  = sales.Sum(x => SalesSign(x.Type) * x.Amount);
        var totalOutflow = purchases.Sum(x => x.Amount);
        // Entries counts every row from all four sources, receipts and payments included.
        UpdateSummary($"Total Sales: ₹{totalInflow:N2}", $"Total Purchases: ₹{totalOutflow:N2}", $"Entries: {all.Count}");
    }

    // ── Sales Register ────────────────────────────────────────────
    private void LoadSalesRegister(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // Lists every sales document in the range, newest first, with each row's amounts as
        // stored. Only the summary weights credit notes and estimates.
        var data = db.SalesInvoices.Include(i => i.Customer)
            .Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to)
            .OrderByDescending(i => i.InvoiceDate)
            .Select(i => new
            {
                Invoice   = i.InvoiceNumber,
                Date      = i.InvoiceDate,
                Customer  = i.Customer == null ? "-" : i.Customer.Name,
                Type      = i.InvoiceType,
                Subtotal  = i.SubTotal,
                CGST      = i.TotalCGST,
                SGST      = i.TotalSGST,
                IGST      = i.TotalIGST,
                Total     = i.GrandTotal,
                Paid      = i.AmountPaid,
                Due       = i.BalanceDue,
                Status    = i.PaymentStatus
            }).ToList();

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = data;
        // For example, an invoice of 1,000 with 180 tax, a credit note of 200 with 36 tax and an
        // estimate of 500 give Total Sales 800 and Tax Collected 144. The invoice count still
        // includes all three documents.
        UpdateSummary($"Total Sales: ₹{data.Sum(d => SalesSign(d.Type) * d.Total):N2}", $"Tax Collected: ₹{data.Sum(d => SalesSign(d.Type) * (d.CGST + d.SGST + d.IGST)):N2}", $"Invoices: {data.Count}");
    }

    /// <summary>
    /// How a sales document counts in a sales total: a credit note takes its amount back and an
    /// estimate is no sale. The type may carry the Day Book's "Sales — " prefix.
    /// </summary>
    private static int SalesSign(string type) => type.EndsWith("CreditNote") ? -1 : type.EndsWith("Estimate") ? 0 : 1;

    /// <summary>A debit note returns goods to the vendor, so it takes its amount back.</summary>
    private static int PurchaseSign(string type) => type == "DebitNote" ? -1 : 1;

    // ── Purchase Register ─────────────────────────────────────────
    private void LoadPurchaseRegister(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // Lists every purchase document in the range, newest first, including debit notes and the
        // vendor's own invoice number.
        var data = db.PurchaseInvoices.Include(i => i.Vendor)
            .Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to)
            .OrderByDescending(i => i.InvoiceDate)
            .Select(i => new
            {
                Invoice       = i.InvoiceNumber,
                VendorInv     = i.VendorInvoiceNumber,
                Date          = i.InvoiceDate,
                Vendor        = i.Vendor == null ? "-" : i.Vendor.Name,
                Type          = i.InvoiceType,
                Subtotal      = i.SubTotal,
                CGST          = i.TotalCGST,
                SGST          = i.TotalSGST,
                IGST          = i.TotalIGST,
                Total         = i.GrandTotal,
                Paid          = i.AmountPaid,
                Due           = i.BalanceDue,
                Status        = i.PaymentStatus
            }).ToList();

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = data;
        // A debit note is subtracted. For example, a bill of 2,000 and a debit note of 300 give
        // Total Purchases 1,700, while Bills shows 2.
        UpdateSummary($"Total Purchases: ₹{data.Sum(d => PurchaseSign(d.Type) * d.Total):N2}", $"Input Tax: ₹{data.Sum(d => PurchaseSign(d.Type) * (d.CGST + d.SGST + d.IGST)):N2}", $"Bills: {data.Count}");
    }

    // ── Stock Summary ─────────────────────────────────────────────
    private void LoadStockSummary(IxsaRioDbContext db)
    {
        // Lists all products, with no date filter, sorted by name. Stock value is current stock
        // times purchase price, computed in the query.
        var data = db.Products.Include(p => p.Unit).Include(p => p.Category)
            .OrderBy(p => p.Name)
            .Select(p => new
            {
                Product       = p.Name,
                Code          = p.ItemCode,
                Category      = p.Category == null ? "-" : p.Category.Name,
                Unit          = p.Unit == null ? "-" : p.Unit.ShortName,
                Opening       = p.OpeningStock,
                Current       = p.CurrentStock,
                CostPrice     = p.PurchasePrice,
                SalePrice     = p.SellingPrice,
                StockValue    = p.CurrentStock * p.PurchasePrice
            }).ToList();

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = data;
        // "Low Stock" counts only products at zero or negative stock. It has no positive
        // threshold.
        int low = data.Count(d => d.Current <= 0);
        UpdateSummary($"Products: {data.Count}", $"Stock Value: ₹{data.Sum(d => d.StockValue):N2}", $"Low Stock: {low}");
    }

    // ── Outstanding Receivables ───────────────────────────────────
    private void LoadReceivables(IxsaRioDbContext db)
    {
        // Covers all dates, not just the picked range. It keeps documents with an unpaid balance,
        // leaves out estimates and credit notes, and lists the oldest first.
        var data = db.SalesInvoices.Include(i => i.Customer)
            .Where(i => i.BalanceDue > 0 && i.InvoiceType != "Estimate" && i.InvoiceType != "CreditNote")
            .OrderBy(i => i.InvoiceDate)
            .Select(i => new
            {
                Invoice    = i.InvoiceNumber,
                Date       = i.InvoiceDate,
                Customer   = i.Customer == null ? "-" : i.Customer.Name,
                Total      = i.GrandTotal,
                Paid       = i.AmountPaid,
                Due        = i.BalanceDue,
                Status     = i.PaymentStatus
            }).ToList();

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = data;
        // The empty third string makes UpdateSummary show only two tiles.
        UpdateSummary($"Total Receivable: ₹{data.Sum(d => d.Due):N2}", $"Bills: {data.Count}", "");
    }

    // ── Outstanding Payables ──────────────────────────────────────
    private void LoadPayables(IxsaRioDbContext db)
    {
        // Covers all dates. It keeps bills with an unpaid balance and leaves out only debit notes.
        var data = db.PurchaseInvoices.Include(i => i.Vendor)
            .Where(i => i.BalanceDue > 0 && i.InvoiceType != "DebitNote")
            .OrderBy(i => i.InvoiceDate)
            .Select(i => new
            {
                Invoice      = i.InvoiceNumber,
                Date         = i.InvoiceDate,
                Vendor       = i.Vendor == null ? "-" : i.Vendor.Name,
                Total        = i.GrandTotal,
                Paid         = i.AmountPaid,
                Due          = i.BalanceDue,
                Status       = i.PaymentStatus
            }).ToList();

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = data;
        UpdateSummary($"Total Payable: ₹{data.Sum(d => d.Due):N2}", $"Bills: {data.Count}", "");
    }

    // ── Customer Ledger ───────────────────────────────────────────
    private void LoadCustomerLedger(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // Get selected customer
        int customerId;
        // SelectedValue must be an int id. With no selection the user is told and the method
        // returns, leaving the grid that OnGenerate cleared.
        if (CustomerCombo.SelectedValue is int cid) customerId = cid;
        else { MessageBox.Show("Please select a Customer first.", "Select Customer", MessageBoxButton.OK, MessageBoxImage.Information); return; }

        // Find looks the customer up by key. An id with no matching row ends the report silently.
        var customer = db.Customers.Find(customerId);
        if (customer == null) return;

        // Opening balance
        var rows = new List<LedgerRow>();
        // The balance brought forward is the customer's opening balance plus the invoices, less the
        // credit notes and receipts, dated before the From date. Positive means the customer owes
        // us and is shown as a debit. Negative is shown as a credit.
        decimal runningBalance = customer.OpeningBalance
            + db.SalesInvoices.Where(i => i.CustomerId == customerId && i.InvoiceDate < from).AsEnumerable().Sum(i => SalesSign(i.InvoiceType) * i.GrandTotal)
            - db.PaymentsIn.Where(p => p.CustomerId == customerId && p.PaymentDate < from).AsEnumerable().Sum(p => p.Amount);
        // A balance of zero adds no row, so the ledger then starts with the first transaction.
        if (runningBalance != 0)
            rows.Add(new LedgerRow { Date = from.Date, Type = "Opening Balance", Reference = "B/F", Particulars = "Balance Brought Forward", Debit = runningBalance > 0 ? runningBalance : 0, Credit = runningBalance < 0 ? Math.Abs(runningBalance) : 0, Balance = runningBalance });
        // Estimates are no sale, so they stay out of the ledger.
        var invoices = db.SalesInvoices
            .Where(i => i.CustomerId == customerId && i.InvoiceDate >= from && i.InvoiceDate <= to && i.InvoiceType != "Estimate")
            .OrderBy(i => i.InvoiceDate).ThenBy(i => i.InvoiceNumber)
            .ToList();

        // Receipts from this customer within the range.
        var payments = db.PaymentsIn
            .Where(p => p.CustomerId == customerId && p.PaymentDate >= from && p.PaymentDate <= to)
            .OrderBy(p => p.PaymentDate).ThenBy(p => p.ReceiptNumber)
            .ToList();

        // Invoices and receipts are merged into tuples holding the date, the reference, an
        // is-invoice flag and the entity. They are sorted by date and then by reference text, so
        // on a single day a receipt can come before an invoice and the running balance shifts
        // accordingly.
        var combined = invoices.Select(i => (i.InvoiceDate, i.InvoiceNumber, true, (object)i))
            .Concat(payments.Select(p => (p.PaymentDate, p.ReceiptNumber, false, (object)p)))
            .OrderBy(x => x.Item1).ThenBy(x => x.Item2)
            .ToList();

        foreach (var entry in combined)
        {
            // Item3 is true for rows that came from the invoice list.
            if (entry.Item3) // Invoice (debit for customer — increases receivable)
            {
                var inv = (SalesInvoice)entry.Item4;
                // Only a credit note lowers the balance. Every other type left after the estimate
                // filter raises it.
                bool isCredit = inv.InvoiceType == "CreditNote";
                decimal amount = inv.GrandTotal;
                // A credit note lowers the receivable and a tax invoice raises it. For example, an
                // opening balance of 1,000 plus a 500 invoice and a 200 credit note gives 1,300.
                runningBalance += isCredit ? -amount : amount;
                rows.Add(new LedgerRow
                {
                    Date       = inv.InvoiceDate,
                    Type       = isCredit ? "Credit Note" : inv.InvoiceType,
                    Reference  = inv.InvoiceNumber,
                    Particulars= "Invoice to " + customer.Name,
                    Debit      = isCredit ? 0 : amount,
                    Credit     = isCredit ? amount : 0,
                    Balance    = runningBalance
                });
            }
            else // Payment received (credit for customer — reduces receivable)
            {
                // Item4 holds the PaymentIn when Item3 is false.
                var pay = (PaymentIn)entry.Item4;
                // A receipt always lowers what the customer owes. For example, a balance of 1,300
                // less a 300 receipt gives 1,000.
                runningBalance -= pay.Amount;
                // Particulars names the payment mode and adds the reference number only when one
                // is present.
                rows.Add(new LedgerRow
                {
                    Date       = pay.PaymentDate,
                    Type       = "Receipt",
                    Reference  = pay.ReceiptNumber,
                    Particulars= "Payment received (" + pay.PaymentMode + ")" + (string.IsNullOrEmpty(pay.ReferenceNumber) ? "" : " — " + pay.ReferenceNumber),
                    Debit      = 0,
                    Credit     = pay.Amount,
                    Balance    = runningBalance
                });
            }
        }

        // Closing balance
        rows.Add(new LedgerRow { Date = to.Date, Type = "Closing Balance", Reference = "C/F", Particulars = "Balance Carried Forward", Debit = 0, Credit = 0, Balance = runningBalance });

        // The grid shows the ledger rows, including the B/F row when one exists and the C/F row
        // that is always added.
        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = rows;
        // This replaces the title OnGenerate set, so the PDF header and the export file name carry
        // the customer. ExportFileName removes the "|" and ":" this adds.
        _currentReportTitle = "Customer Ledger — " + customer.Name;
        if (!string.IsNullOrEmpty(customer.GSTIN)) _currentReportTitle += " | GSTIN: " + customer.GSTIN;

        // The B/F and C/F rows are left out so that the opening balance is not counted as sales.
        // For example, opening 1,000, an invoice of 500, a credit note of 200 and a receipt of 300
        // give Debit 500, Credit 500 and Closing 1,000.
        var txnRows = rows.Where(r => r.Type != "Opening Balance" && r.Type != "Closing Balance").ToList();
        UpdateSummary(
            $"Total Debit (Sales): ₹{txnRows.Sum(r => r.Debit):N2}",
            $"Total Credit (Receipts): ₹{txnRows.Sum(r => r.Credit):N2}",
            $"Closing Balance: ₹{runningBalance:N2}");
    }

    // ── Vendor Ledger ─────────────────────────────────────────────
    private void LoadVendorLedger(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // The vendor id is read from the picker, as the customer ledger does.
        int vendorId;
        // With no vendor selected the user is told and the method returns, leaving the grid empty.
        if (VendorCombo.SelectedValue is int vid) vendorId = vid;
        else { MessageBox.Show("Please select a Vendor first.", "Select Vendor", MessageBoxButton.OK, MessageBoxImage.Information); return; }

        // A vendor id with no matching row ends the report silently.
        var vendor = db.Vendors.Find(vendorId);
        if (vendor == null) return;

        // The rows are built in date order, starting with an optional B/F row and ending with a
        // C/F row.
        var rows = new List<LedgerRow>();
        // On this side the sign is reversed: a positive balance is owed to the vendor, so it shows
        // as a credit, and a negative balance shows as a debit. Bills, less debit notes and
        // payments, dated before the From date are brought forward with the opening balance.
        decimal runningBalance = vendor.OpeningBalance // Positive = we owe vendor
            + db.PurchaseInvoices.Where(i => i.VendorId == vendorId && i.InvoiceDate < from).AsEnumerable().Sum(i => PurchaseSign(i.InvoiceType) * i.GrandTotal)
            - db.PaymentsOut.Where(p => p.VendorId == vendorId && p.PaymentDate < from).AsEnumerable().Sum(p => p.Amount);
        // An opening balance of zero adds no row. A balance of 800 owed to the vendor shows as a
        // credit of 800, and a balance of -800 shows as a debit of 800.
        if (runningBalance != 0)
            rows.Add(new LedgerRow { Date = from.Date, Type = "Opening Balance", Reference = "B/F", Particulars = "Balance Brought Forward", Debit = runningBalance < 0 ? Math.Abs(runningBalance) : 0, Credit = runningBalance > 0 ? runningBalance : 0, Balance = runningBalance });
        // Unlike the customer ledger, no document type is filtered out here. Debit notes stay in
        // and are handled in the loop.
        var invoices = db.PurchaseInvoices
            .Where(i => i.VendorId == vendorId && i.InvoiceDate >= from && i.InvoiceDate <= to)
            .OrderBy(i => i.InvoiceDate).ThenBy(i => i.InvoiceNumber)
            .ToList();

        var payments = db.PaymentsOut
            .Where(p => p.VendorId == vendorId && p.PaymentDate >= from && p.PaymentDate <= to)
            .OrderBy(p => p.PaymentDate).ThenBy(p => p.VoucherNumber)
            .ToList();

        // This merges bills and payments and sorts them by date and then reference text, just as
        // the customer ledger does.
        var combined = invoices.Select(i => (i.InvoiceDate, i.InvoiceNumber, true, (object)i))
            .Concat(payments.Select(p => (p.PaymentDate, p.VoucherNumber, false, (object)p)))
            .OrderBy(x => x.Item1).ThenBy(x => x.Item2)
            .ToList();

        foreach (var entry in combined)
        {
            // Item3 is true for entries from the purchase invoice list.
            if (entry.Item3) // Purchase invoice (credit for us — we owe vendor)
            {
                var inv = (PurchaseInvoice)entry.Item4;
                // In this method isCredit marks a debit note. It lowers what is owed to the vendor
                // and is shown in the Debit column.
                bool isCredit = inv.InvoiceType == "DebitNote";
                decimal amount = inv.GrandTotal;
                // For example, owing 1,000 and then receiving a bill of 400 and a debit note of
                // 150 leaves 1,250 owed.
                runningBalance += isCredit ? -amount : amount;
                // The vendor's own invoice number is added in brackets only when one is recorded.
                var vendorInvNote = string.IsNullOrEmpty(inv.VendorInvoiceNumber) ? "" : " [Vendor Inv: " + inv.VendorInvoiceNumber + "]";
                rows.Add(new LedgerRow
                {
                    Date       = inv.InvoiceDate,
                    Type       = isCredit ? "Debit Note" : "Purchase",
                    Reference  = inv.InvoiceNumber,
                    Particulars= "Purchase from " + vendor.Name + vendorInvNote,
                    Debit      = isCredit ? amount : 0,
                    Credit     = isCredit ? 0 : amount,
                    Balance    = runningBalance
                });
            }
            else // Payment made (debit — reduces our payable)
            {
                // Item4 holds the PaymentOut when Item3 is false.
                var pay = (PaymentOut)entry.Item4;
                // A payment always lowers the amount owed to the vendor.
                runningBalance -= pay.Amount;
                rows.Add(new LedgerRow
                {
                    Date       = pay.PaymentDate,
                    Type       = "Payment",
                    Reference  = pay.VoucherNumber,
                    Particulars= $"Payment to {vendor.Name} ({pay.PaymentMode})" + (string.IsNullOrEmpty(pay.ReferenceNumber) ? "" : " — " + pay.ReferenceNumber),
                    Debit      = pay.Amount,
                    Credit     = 0,
                    Balance    = runningBalance
                });
            }
        }

        // The closing row shows the final running balance, with no debit or credit amounts.
        rows.Add(new LedgerRow { Date = to.Date, Type = "Closing Balance", Reference = "C/F", Particulars = "Balance Carried Forward", Debit = 0, Credit = 0, Balance = runningBalance });

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = rows;
        // Sets the export title with the vendor's name and GSTIN, which ExportFileName cleans of
        // characters a file name cannot hold.
        _currentReportTitle = "Vendor Ledger — " + vendor.Name;
        if (!string.IsNullOrEmpty(vendor.GSTIN)) _currentReportTitle += " | GSTIN: " + vendor.GSTIN;

        // For example, opening 500 owed, a bill of 1,000, a debit note of 100 and a payment of 600
        // give Credit 1,000, Debit 700 and Closing 800.
        var txnRows = rows.Where(r => r.Type != "Opening Balance" && r.Type != "Closing Balance").ToList();
        UpdateSummary(
            $"Total Credit (Purchases): ₹{txnRows.Sum(r => r.Credit):N2}",
            $"Total Debit (Payments): ₹{txnRows.Sum(r => r.Debit):N2}",
            $"Closing Balance: ₹{runningBalance:N2}");
    }

    // ── GSTR-1 Summary ────────────────────────────────────────────
    private void LoadGSTR1(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // Only TaxInvoice documents are counted, so credit notes and estimates stay out. Grouping
        // happens in memory after AsEnumerable. Customers with a GSTIN get one row each, while
        // customers without one, or invoices with no customer, share a single "B2C" row.
        var b2b = db.SalesInvoices.Include(i => i.Customer)
            .Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to && i.InvoiceType == "TaxInvoice")
            .AsEnumerable()
            .GroupBy(i => i.Customer?.GSTIN is { Length: > 0 } gstin ? gstin : "B2C")
            .Select(g => new
            {
                GSTIN        = g.Key,
                Invoices     = g.Count(),
                TaxableValue = g.Sum(i => i.TaxableAmount),
                CGST         = g.Sum(i => i.TotalCGST),
                SGST         = g.Sum(i => i.TotalSGST),
                IGST         = g.Sum(i => i.TotalIGST),
                Cess         = g.Sum(i => i.TotalCess),
                Total        = g.Sum(i => i.GrandTotal)
            }).ToList();

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = b2b;
        // Total Tax here includes cess. Entries counts the grouped rows, not the invoices.
        UpdateSummary($"Total Taxable: ₹{b2b.Sum(d => d.TaxableValue):N2}", $"Total Tax: ₹{b2b.Sum(d => d.CGST + d.SGST + d.IGST + d.Cess):N2}", $"Entries: {b2b.Count}");
    }

    // ── GSTR-3B Summary ───────────────────────────────────────────
    private void LoadGSTR3B(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // Output tax leaves out estimates, and a credit note takes its amounts off the outward
        // figures.
        var sales = db.SalesInvoices.Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to && i.InvoiceType != "Estimate").ToList();
        // Every purchase document in the range is kept. PurchaseSign then subtracts debit notes.
        var purchases = db.PurchaseInvoices.Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to).ToList();

        // Credit notes are subtracted and estimates are already filtered out.
        decimal outputTax = sales.Sum(s => SalesSign(s.InvoiceType) * (s.TotalCGST + s.TotalSGST + s.TotalIGST));
        // A debit note's tax is taken off the input tax credit.
        decimal inputTax  = purchases.Sum(p => PurchaseSign(p.InvoiceType) * (p.TotalCGST + p.TotalSGST + p.TotalIGST));

        // Two rows, one for outward supplies and one for input tax credit, each with signed
        // taxable value and tax heads. Cess is not included here.
        var summary = new[]
        {
            new { Section = "3.1 Outward Taxable Supplies", Taxable = sales.Sum(s => SalesSign(s.InvoiceType) * s.TaxableAmount), CGST = sales.Sum(s => SalesSign(s.InvoiceType) * s.TotalCGST), SGST = sales.Sum(s => SalesSign(s.InvoiceType) * s.TotalSGST), IGST = sales.Sum(s => SalesSign(s.InvoiceType) * s.TotalIGST) },
            new { Section = "4.A ITC on Purchases",         Taxable = purchases.Sum(p => PurchaseSign(p.InvoiceType) * p.TaxableAmount), CGST = purchases.Sum(p => PurchaseSign(p.InvoiceType) * p.TotalCGST), SGST = purchases.Sum(p => PurchaseSign(p.InvoiceType) * p.TotalSGST), IGST = purchases.Sum(p => PurchaseSign(p.InvoiceType) * p.TotalIGST) }
        };

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = summary;
        // Net Payable is output minus input and goes negative when input exceeds output. For
        // example, output 18,000 and input 20,000 give -2,000.
        UpdateSummary($"Output Tax: ₹{outputTax:N2}", $"Input Tax Credit: ₹{inputTax:N2}", $"Net Payable: ₹{(outputTax - inputTax):N2}");
    }

    // ── Payment In Register ───────────────────────────────────────
    private void LoadPaymentInRegister(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // Receipts in the range, newest first. A null reference shows as "-", while an empty
        // string stays empty.
        var data = db.PaymentsIn.Include(p => p.Customer)
            .Where(p => p.PaymentDate >= from && p.PaymentDate <= to)
            .OrderByDescending(p => p.PaymentDate)
            .Select(p => new
            {
                Receipt    = p.ReceiptNumber,
                Date       = p.PaymentDate,
                Customer   = p.Customer == null ? "-" : p.Customer.Name,
                Amount     = p.Amount,
                Mode       = p.PaymentMode,
                Reference  = p.ReferenceNumber ?? "-"
            }).ToList();

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = data;
        // The third tile is empty and is therefore not shown.
        UpdateSummary($"Total Received: ₹{data.Sum(d => d.Amount):N2}", $"Receipts: {data.Count}", "");
    }

    // ── Payment Out Register ──────────────────────────────────────
    private void LoadPaymentOutRegister(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // Vendor payments in the range, newest first, with a null reference shown as "-".
        var data = db.PaymentsOut.Include(p => p.Vendor)
            .Where(p => p.PaymentDate >= from && p.PaymentDate <= to)
            .OrderByDescending(p => p.PaymentDate)
            .Select(p => new
            {
                Voucher   = p.VoucherNumber,
                Date      = p.PaymentDate,
                Vendor    = p.Vendor == null ? "-" : p.Vendor.Name,
                Amount    = p.Amount,
                Mode      = p.PaymentMode,
                Reference = p.ReferenceNumber ?? "-"
            }).ToList();

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = data;
        // Shows the total paid and the voucher count, with no third tile.
        UpdateSummary($"Total Paid: ₹{data.Sum(d => d.Amount):N2}", $"Vouchers: {data.Count}", "");
    }

    // ── Profit & Loss ─────────────────────────────────────────────
    private void LoadProfitLoss(IxsaRioDbContext db, DateTime from, DateTime to)
    {
        // Sales documents in the range without estimates. The signed sums below run in memory, so
        // the rows are loaded first.
        var salesList    = db.SalesInvoices.Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to && i.InvoiceType != "Estimate").AsEnumerable().ToList();
        // All purchase documents in the range. Debit notes are subtracted by PurchaseSign in the
        // sums.
        var purchaseList = db.PurchaseInvoices.Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to).AsEnumerable().ToList();

        // This is a signed sum of grand totals, so tax is included. A credit note of 200 lowers
        // the sum by 200.
        decimal totalSales     = salesList.Sum(i => SalesSign(i.InvoiceType) * i.GrandTotal);
        decimal totalPurchases = purchaseList.Sum(i => PurchaseSign(i.InvoiceType) * i.GrandTotal);
        decimal salesTaxOut    = salesList.Sum(i => SalesSign(i.InvoiceType) * (i.TotalCGST + i.TotalSGST + i.TotalIGST));
        decimal purchaseTaxIn  = purchaseList.Sum(i => PurchaseSign(i.InvoiceType) * (i.TotalCGST + i.TotalSGST + i.TotalIGST));
        // Both totals include tax. Gross is sales minus purchases, and then the GST left to pay,
        // output less input, is taken off. For example, sales 118,000, purchases 59,000, output
        // GST 18,000 and input GST 9,000 give gross 59,000 and net 50,000.
        decimal grossProfit    = totalSales - totalPurchases;
        // This is gross minus output GST plus input GST, which is the same as taking off the GST
        // left to pay.
        decimal netApprox      = grossProfit - salesTaxOut + purchaseTaxIn;

        // The P&L is shown as six label and amount rows in the grid.
        var rows = new[]
        {
            new { Particulars = "Total Sales (incl. tax)", Amount = totalSales },
            new { Particulars = "Total Purchases",         Amount = totalPurchases },
            new { Particulars = "Gross Profit",            Amount = grossProfit },
            new { Particulars = "GST Output",              Amount = salesTaxOut },
            new { Particulars = "GST Input",               Amount = purchaseTaxIn },
            new { Particulars = "Net Profit (approx.)",    Amount = netApprox }
        };

        ReportGrid.AutoGenerateColumns = true;
        ReportGrid.ItemsSource = rows;
        UpdateSummary($"Sales: ₹{totalSales:N2}", $"Purchases: ₹{totalPurchases:N2}", $"Net Profit: ₹{netApprox:N2}");
    }

    /// <summary>
    /// Rebuilds the tile strip from scratch. Each non-empty string becomes one rounded, tinted
    /// tile, so there are at most three tiles and an empty string adds none.
    /// </summary>
    private void UpdateSummary(string s1, string s2, string s3)
    {
        SummaryPanel.Children.Clear();
        foreach (var txt in new[] { s1, s2, s3 })
        {
            // Loaders pass "" for an unused slot, and that slot is skipped here.
            if (string.IsNullOrEmpty(txt)) continue;
            var b = new Border
            {
                Background   = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xEF, 0xF6, 0xFF)),
                CornerRadius = new CornerRadius(8),
                Padding      = new Thickness(18, 8, 18, 8),
                Margin       = new Thickness(0, 0, 12, 0)
            };
            b.Child = new TextBlock
            {
                Text = txt, FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1D, 0x4E, 0xD8))
            };
            SummaryPanel.Children.Add(b);
        }
    }

    /// <summary>
    /// Only text columns get a new header. Any other generated column keeps its property name.
    /// </summary>
    private void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
        // Make headers readable: "CustomerName" → "Customer Name"
        if (e.Column is DataGridTextColumn tc)
        {
            // The property name of the row type becomes the source of the header.
            string name = e.PropertyName;
            // Insert space before uppercase letters
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                // A space goes in only where a capital follows a non-capital, so runs of capitals
                // stay together. For example, "VendorInv" becomes "Vendor Inv", "TaxableValue"
                // becomes "Taxable Value" and "CGST" stays "CGST".
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i-1]))
                    sb.Append(' ');
                sb.Append(name[i]);
            }
            // Only the header text changes. The column is still bound to the original property.
            tc.Header = sb.ToString();
        }
    }

    /// <summary>
    /// The name the save dialogs suggest: the report title with its spaces as underscores and the
    /// characters a file name cannot hold, such as the ledger title's "|" and ":", left out.
    /// </summary>
    private string ExportFileName(string extension) =>
        $"IxsaRio_{string.Concat(_currentReportTitle.Split(Path.GetInvalidFileNameChars())).Replace(" ", "_")}_{DateTime.Now:yyyyMMdd}.{extension}";

    // ── Export CSV ────────────────────────────────────────────────
    private void OnExportCsv(object sender, RoutedEventArgs e)
    {
        // ItemsSource is null before any report and after a generation that set nothing.
        if (ReportGrid.ItemsSource == null) { MessageBox.Show("Generate a report first.", "No Data", MessageBoxButton.OK, MessageBoxImage.Information); return; }

        // Suggests a file name built from the current title and today's date.
        var dlg = new SaveFileDialog
        {
            Filter   = "CSV files (*.csv)|*.csv",
            FileName = ExportFileName("csv")
        };
        // Cancelling the dialog ends the export.
        if (dlg.ShowDialog() != true) return;

        // The rows are taken from the grid's source, not from the visible columns, so the export
        // ignores column order and sorting.
        var items = ReportGrid.ItemsSource.Cast<object>().ToList();
        // An empty report returns without writing a file or showing a message.
        if (items.Count == 0) return;

        // The column set comes from the first row's public instance properties, and every row is
        // read with those same properties.
        var props = items[0].GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        var sb = new StringBuilder();
        // The header uses the raw property names in quotes, not the spaced headers the grid shows.
        sb.AppendLine(string.Join(",", props.Select(p => "\"" + p.Name + "\"")));

        foreach (var item in items)
        {
            var row = props.Select(p =>
            {
                var val = p.GetValue(item);
                // Each value is quoted with its inner quotes doubled. For example, He said "hi"
                // becomes "He said ""hi""". A null becomes an empty, unquoted field, and other
                // values are written with their ToString result in the current culture.
                return val != null ? "\"" + val.ToString()!.Replace("\"", "\"\"") + "\"" : "";
            });
            // One line per row, with fields in property order and separated by commas.
            sb.AppendLine(string.Join(",", row));
        }

        // The file is written as UTF-8 with a byte-order mark, so the ₹ sign and names in other
        // scripts survive when the file is opened in a spreadsheet. A file that is open elsewhere
        // or a folder that cannot be written is reported, and nothing is saved.
        try { File.WriteAllText(dlg.FileName, sb.ToString(), Encoding.UTF8); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        { MessageBox.Show("Could not save the CSV:\n" + ex.Message, "Export CSV", MessageBoxButton.OK, MessageBoxImage.Error); return; }
        // This success message appears only when the write did not throw.
        MessageBox.Show("CSV saved to:\n" + dlg.FileName, "Export CSV", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    // ── Print / PDF ───────────────────────────────────────────────
    private void OnPrintPdf(object sender, RoutedEventArgs e)
    {
        // The same guard as the CSV export: there is nothing to print until a report has set the
        // grid.
        if (ReportGrid.ItemsSource == null) { MessageBox.Show("Generate a report first.", "No Data", MessageBoxButton.OK, MessageBoxImage.Information); return; }

        // Suggests a .pdf file name built from the same title and date.
        var dlg = new SaveFileDialog
        {
            Filter   = "PDF files (*.pdf)|*.pdf",
            FileName = ExportFileName("pdf")
        };
        // Cancelling the dialog ends the export before any document is built.
        if (dlg.ShowDialog() != true) return;

        // An empty report stops here, so no document is built and no file is written.
        var items = ReportGrid.ItemsSource.Cast<object>().ToList();
        if (items.Count == 0) return;

        // The table's columns are the first row's public properties, as in the CSV export.
        var props = items[0].GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

        // Describes a single-page template that QuestPDF flows across as many A4 landscape pages
        // as the rows need. Nothing is written until GeneratePdf runs.
        var document = QuestPDF.Fluent.Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(QuestPDF.Helpers.PageSizes.A4.Landscape());
                page.Margin(20);

                // The header has the program name, the report title and the optional period on the
                // left, and the generation time on the right.
                page.Header().Row(headerRow =>
                {
                    headerRow.RelativeItem().Column(c =>
                    {
                        c.Item().Text("IxsaRio").FontSize(18).Bold().FontColor("#0D47A1");
                        c.Item().Text(_currentReportTitle).FontSize(13).Bold().FontColor("#1A2B42");
                        // The period line appears only when a period has been recorded.
                        if (!string.IsNullOrEmpty(_currentReportPeriod))
                            c.Item().Text("Period: " + _currentReportPeriod).FontSize(9).FontColor("#64748B");
                    });
                    // A fixed 140-point column on the right holds the generation timestamp.
                    headerRow.ConstantItem(140).AlignRight().Column(c =>
                    {
                        c.Item().Text($"Generated: {DateTime.Now:dd-MMM-yyyy HH:mm}").FontSize(8).FontColor("#94A3B8");
                    });
                });

                page.Content().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        // One relative column per property gives every column the same width.
                        for (int i = 0; i < props.Length; i++) cols.RelativeColumn();
                    });

                    // Header row
                    table.Header(header =>
                    {
                        // The header cells use the raw property names.
                        foreach (var prop in props)
                            header.Cell().Background("#1A3A6B").Padding(6)
                                  .Text(prop.Name).Bold().FontSize(9).FontColor(QuestPDF.Helpers.Colors.White);
                    });

                    // Rows alternate background, starting with white, because the flag is flipped
                    // after each row's colour is chosen.
                    bool alt = false;
                    foreach (var item in items)
                    {
                        var bg = alt ? "#F0F4FF" : "#FFFFFF";
                        alt = !alt;
                        foreach (var prop in props)
                        {
                            // A null value becomes an empty cell.
                            var val = prop.GetValue(item)?.ToString() ?? "";
                            table.Cell().Background(bg).Padding(5).Text(val).FontSize(8);
                        }
                    }
                });

                // The footer shows "Page n of m" in small grey text.
                page.Footer().AlignCenter().Text(t =>
                {
                    t.DefaultTextStyle(s => s.FontSize(8).FontColor("#94A3B8"));
                    t.Span("Page ");
                    t.CurrentPageNumber();
                    t.Span(" of ");
                    t.TotalPages();
                });
            });
        });
        // A PDF that is open in a viewer, or a folder that cannot be written, is reported, and
        // nothing is opened.
        try { document.GeneratePdf(dlg.FileName); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        { MessageBox.Show("Could not save the PDF:\n" + ex.Message, "Print PDF", MessageBoxButton.OK, MessageBoxImage.Error); return; }

        // Opens the saved PDF through the shell, so the program registered for .pdf shows it, and
        // then confirms the saved path.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
        MessageBox.Show("PDF saved to:\n" + dlg.FileName, "Print PDF", MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
