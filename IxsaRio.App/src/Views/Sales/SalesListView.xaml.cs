/*
 * Runs the sales screen: a filtered list of invoices and a form for creating or editing one. The
 * form's rows live in _items, an observable collection bound to ItemsGrid. Each row computes its
 * own amounts, and Recalculate adds them up for the totals panel. Saving goes through ApplyItems,
 * which writes the rows and totals onto the invoice and records stock movements tagged
 * "SalesInvoice". Editing and deleting first undo those movements through ReverseStock. Each
 * handler that touches the database creates its own service scope and context and disposes of it
 * on return.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.App.Services;
using IxsaRio.Core.Helpers;
using IxsaRio.Core.Models;
using IxsaRio.Data;
namespace IxsaRio.App.Views.Sales;
public partial class SalesListView : UserControl
{
    /// <summary>
    /// Rows of the open form. A new collection replaces it every time the form opens, so ItemsGrid
    /// must be rebound to it each time.
    /// </summary>
    private ObservableCollection<InvoiceItemRow> _items = new();
    /// <summary>
    /// Active products with their slab, HSN code and unit loaded. It feeds the product column and
    /// the lookup in OnItemChanged.
    /// </summary>
    private List<Product> _products = new();
    /// <summary>
    /// Whether the chosen customer is in another state. New rows take this value, and every row
    /// gets it again when the customer changes.
    /// </summary>
    private bool _isInterState;
    /// <summary>
    /// The full active customer list. OnCustomerSearch narrows a copy of it while typing and
    /// restores it when the text is cleared.
    /// </summary>
    private List<Customer> _allCustomers = new();
    /// <summary>
    /// Null while creating an invoice and the invoice Id while editing one. OnSave branches on it
    /// and clears it after an update.
    /// </summary>
    private int? _editInvoiceId;

    /// <summary>
    /// Loading the list waits for Loaded. The date range defaults to the first of the current month
    /// through today.
    /// </summary>
    public SalesListView()
    {
        InitializeComponent();
        Loaded += (s, e) => LoadList();
        FromDate.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        ToDate.SelectedDate = DateTime.Today;
        InvoiceDatePicker.SelectedDate = DateTime.Today;
    }

    /// <summary>
    /// ToDate is made exclusive at midnight of the next day, so invoices stamped late on ToDate are
    /// still included. The search lowercases both sides and matches the invoice number or the
    /// customer name as a substring. The total is the sum of GrandTotal over exactly the rows
    /// listed.
    /// </summary>
    private void LoadList(string? search = null)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var items = db.SalesInvoices.Include(s => s.Customer).AsQueryable();
        if (FromDate.SelectedDate != null) items = items.Where(s => s.InvoiceDate >= FromDate.SelectedDate.Value);
        if (ToDate.SelectedDate != null) items = items.Where(s => s.InvoiceDate < ToDate.SelectedDate.Value.AddDays(1));
        if (!string.IsNullOrWhiteSpace(search)) { var s = search.ToLower(); items = items.Where(i => i.InvoiceNumber.ToLower().Contains(s) || i.Customer!.Name.ToLower().Contains(s)); }
        var list = items.OrderByDescending(s => s.InvoiceDate).ToList();
        InvoiceGrid.ItemsSource = list;
        TotalText.Text = $"Total: ₹{list.Sum(s => s.GrandTotal):N2}";
    }

    /// <summary>
    /// Both the search box and the filter button re-run the whole query with the current text and
    /// dates.
    /// </summary>
    private void OnSearch(object sender, TextChangedEventArgs e) => LoadList(SearchBox.Text);
    private void OnFilter(object sender, RoutedEventArgs e) => LoadList(SearchBox.Text);

    /// <summary>
    /// Resets the edit state before the form shows, so the next save takes the new-invoice path.
    /// The inter-state flag stays false until a customer is picked.
    /// </summary>
    private void OnNewInvoice(object sender, RoutedEventArgs e)
    {
        _editInvoiceId = null;
        _isInterState = false;
        ListPanel.Visibility = Visibility.Collapsed;
        FormPanel.Visibility = Visibility.Visible;
        InvoiceFormTitle.Text = "New Invoice";
        InvoiceNumberBadge.Visibility = Visibility.Collapsed;
        InvoiceNumberLabel.Text = "";

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        LoadChoices(db);
        // A fresh collection rather than a cleared one, so rows from an earlier form cannot carry
        // over.
        _items = new ObservableCollection<InvoiceItemRow>();
        ItemsGrid.ItemsSource = _items;
        InvoiceTypeCombo.SelectedIndex = 0; NotesBox.Text = ""; EWayBillBox.Text = "";
        InvoiceDatePicker.SelectedDate = DateTime.Today; DueDatePicker.SelectedDate = null;
        // Zeroes the totals panel for the empty form.
        Recalculate();
    }

    /// <summary>
    /// Only active customers and products are offered. The product query eagerly loads slab, HSN
    /// code and unit, because OnItemChanged reads them after this context is disposed.
    /// </summary>
    private void LoadChoices(IxsaRioDbContext db)
    {
        _allCustomers = db.Customers.Where(c => c.IsActive).OrderBy(c => c.Name).ToList();
        CustomerCombo.ItemsSource = _allCustomers;
        _products = db.Products.Include(p => p.GSTSlab).Include(p => p.HSNCode).Include(p => p.Unit).Where(p => p.IsActive).OrderBy(p => p.Name).ToList();
        ProductColumn.ItemsSource = _products;
    }

    /// <summary>
    /// The filter runs on every key except Enter, Escape and Tab, so those keys neither refilter
    /// nor reopen the dropdown. Name and customer code match without regard to case, and phone
    /// matches as typed.
    /// </summary>
    private void OnCustomerSearch(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Escape || e.Key == System.Windows.Input.Key.Tab) return;
        var text = CustomerCombo.Text;
        CustomerCombo.ItemsSource = string.IsNullOrWhiteSpace(text) ? _allCustomers : _allCustomers.Where(c => c.Name.Contains(text, StringComparison.OrdinalIgnoreCase) || (c.CustomerCode != null && c.CustomerCode.Contains(text, StringComparison.OrdinalIgnoreCase)) || (c.Phone != null && c.Phone.Contains(text))).ToList();
        CustomerCombo.IsDropDownOpen = true;
    }

    /// <summary>
    /// Each row button carries the invoice Id in its Tag. A button without an int Tag does nothing.
    /// </summary>
    private void OnEditInvoiceClick(object sender, RoutedEventArgs e) { if (sender is Button { Tag: int id }) LoadInvoiceForEdit(id); }
    private void OnDeleteInvoiceClick(object sender, RoutedEventArgs e) { if (sender is Button { Tag: int id }) DeleteInvoice(id); }
    private void OnPrintInvoiceClick(object sender, RoutedEventArgs e) { if (sender is Button { Tag: int id }) PrintInvoice(id); }

    /// <summary>
    /// Returns silently if the invoice is not found. Rows are rebuilt in item Id order so they
    /// appear in the order they were entered.
    /// </summary>
    private void LoadInvoiceForEdit(int id)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var invoice = db.SalesInvoices.Include(s => s.Items).FirstOrDefault(s => s.Id == id);
        if (invoice == null) return;
        _editInvoiceId = id;
        _isInterState = invoice.IsInterState;
        LoadChoices(db);

        ListPanel.Visibility = Visibility.Collapsed;
        FormPanel.Visibility = Visibility.Visible;
        InvoiceFormTitle.Text = "Edit Invoice";
        InvoiceNumberLabel.Text = invoice.InvoiceNumber;
        InvoiceNumberBadge.Visibility = Visibility.Visible;
        InvoiceDatePicker.SelectedDate = invoice.InvoiceDate;
        DueDatePicker.SelectedDate = invoice.DueDate;
        NotesBox.Text = invoice.Notes ?? "";
        EWayBillBox.Text = invoice.EWayBillNumber ?? "";
        // Picks the combo item whose Tag string equals the stored type. If none matches, nothing
        // is selected.
        InvoiceTypeCombo.SelectedItem = InvoiceTypeCombo.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (string)i.Tag == invoice.InvoiceType);
        // Only active customers are listed, so an inactive customer leaves the combo empty.
        CustomerCombo.SelectedItem = _allCustomers.FirstOrDefault(c => c.Id == invoice.CustomerId);

        _items = new ObservableCollection<InvoiceItemRow>();
        foreach (var item in invoice.Items.OrderBy(i => i.Id))
        {
            // Rates and the inter-state flag go in through the initializer first. Quantity, Rate
            // and DiscountPercent are set on the next line because only their setters call
            // Recalculate, and in this order each row's totals are computed from the saved rates.
            var row = new InvoiceItemRow { SrNo = _items.Count + 1, ProductId = item.ProductId, ProductName = item.ProductName ?? "", HSNCode = item.HSNCode ?? "", Unit = item.Unit ?? "", GSTRate = item.GSTRate, CessRate = item.CessRate, IsInterState = invoice.IsInterState };
            row.Quantity = item.Quantity; row.Rate = item.Rate; row.DiscountPercent = item.DiscountPercent;
            _items.Add(row);
        }
        ItemsGrid.ItemsSource = _items;
        Recalculate();
    }

    /// <summary>Reverses the invoice's stock and unlinks its receipts; the invoice is only marked deleted, so its number stays in use.</summary>
    private void DeleteInvoice(int id)
    {
        // The question comes before any database work, so answering No leaves everything
        // untouched.
        if (MessageBox.Show("Delete this invoice? Stock will be reversed and linked receipts will be unlinked.", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var invoice = db.SalesInvoices.Include(s => s.Items).FirstOrDefault(s => s.Id == id);
        if (invoice == null) return;
        // Stock is put back before the items are removed.
        ReverseStock(db, id);
        // Receipts remain as customer payments but no longer point at the invoice.
        foreach (var pay in db.PaymentsIn.Where(p => p.SalesInvoiceId == id).ToList()) pay.SalesInvoiceId = null;
        db.SalesInvoiceItems.RemoveRange(invoice.Items.ToList());
        invoice.IsDeleted = true;
        // The stock, receipt, item and flag changes are all written by this one SaveChanges call.
        db.SaveChanges();
        MessageBox.Show($"Invoice {invoice.InvoiceNumber} deleted.", "Deleted", MessageBoxButton.OK, MessageBoxImage.Information);
        LoadList(SearchBox.Text);
    }

    /// <summary>
    /// Subtracts each recorded signed quantity, so a sale movement of -3 adds 3 back and a
    /// credit-note movement of +2 takes 2 away. A product that is not found is skipped, but its
    /// movement is still removed. Changes are only tracked here, and the caller saves them.
    /// </summary>
    private static void ReverseStock(IxsaRioDbContext db, int invoiceId)
    {
        var movements = db.StockMovements.Where(sm => sm.ReferenceType == "SalesInvoice" && sm.ReferenceId == invoiceId).ToList();
        foreach (var sm in movements) { var p = db.Products.Find(sm.ProductId); if (p != null) p.CurrentStock -= sm.Quantity; }
        db.StockMovements.RemoveRange(movements);
    }

    /// <summary>
    /// Items are included in Id order so the printout lists them as entered.
    /// </summary>
    private void PrintInvoice(int id)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var invoice = db.SalesInvoices.Include(s => s.Customer).Include(s => s.Items.OrderBy(i => i.Id)).FirstOrDefault(s => s.Id == id);
        if (invoice == null) return;
        var company = db.Companies.FirstOrDefault();
        if (company == null) { MessageBox.Show("No company profile. Fill in the Company Profile before printing."); return; }
        // The print settings saved in Settings, with the defaults that screen shows.
        string Setting(string key, string fallback) => db.AppSettings.FirstOrDefault(s => s.Key == key)?.Value ?? fallback;
        // PrintDuplicateCopy counts only when stored as exactly "true". A missing or unparsable
        // CopiesPerPage gives 2.
        InvoicePdfGenerator.GenerateAndOpen(invoice, company, Setting("DefaultInvoiceTemplate", "ClassicTaxInvoice"),
            Setting("PrintDuplicateCopy", "false") == "true", int.TryParse(Setting("CopiesPerPage", "2"), out var copies) ? copies : 2);
    }

    /// <summary>
    /// Reloads the list so saved or deleted invoices show at once.
    /// </summary>
    private void OnBack(object sender, RoutedEventArgs e) { FormPanel.Visibility = Visibility.Collapsed; ListPanel.Visibility = Visibility.Visible; LoadList(SearchBox.Text); }

    /// <summary>
    /// A cleared selection is ignored. With no company row the company state code is null, which
    /// counts as the same state. Each row is recalculated explicitly because setting IsInterState
    /// does not trigger it.
    /// </summary>
    private void OnCustomerChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CustomerCombo.SelectedItem is not Customer customer) return;
        using var scope = App.Services.CreateScope(); var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var company = db.Companies.FirstOrDefault();
        _isInterState = GSTCalculator.DetermineIsInterState(company?.StateCode, customer.StateCode);
        foreach (var item in _items) { item.IsInterState = _isInterState; item.Recalculate(); }
        Recalculate();
    }

    /// <summary>
    /// Quantity is set explicitly so its setter runs Recalculate. With no rate yet, the row's
    /// amounts are zero.
    /// </summary>
    private void OnAddItem(object sender, RoutedEventArgs e) => _items.Add(new InvoiceItemRow { SrNo = _items.Count + 1, Quantity = 1, IsInterState = _isInterState });

    /// <summary>
    /// CellEditEnding fires before the edited value is committed to the row, so the work is queued
    /// on the dispatcher to run after the commit.
    /// </summary>
    private void OnItemChanged(object sender, DataGridCellEditEndingEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (e.Row.Item is InvoiceItemRow row)
            {
                var product = _products.FirstOrDefault(p => p.Id == row.ProductId);
                // The product's fields, selling price and default discount are copied only when the
                // product has changed, so a rate typed over later is kept.
                if (product != null && row.ProductName != product.Name) { row.ProductName = product.Name; row.HSNCode = product.HSNCode?.Code ?? ""; row.Unit = product.Unit?.ShortName ?? ""; row.GSTRate = product.GSTSlab?.Rate ?? 0; row.CessRate = product.GSTSlab?.CessRate ?? 0; row.Rate = product.SellingPrice; row.DiscountPercent = product.DefaultDiscount; row.IsInterState = _isInterState; row.Recalculate(); }
                Recalculate();
            }
        }));
    }

    /// <summary>
    /// The item count skips rows without a product, but the sums take every row. Cess has no row
    /// property, so it is TaxAmount less the three GST shares. Example: a subtotal of 1049.60 gets
    /// a round-off of 0.40 and a grand total of 1050.00.
    /// </summary>
    private void Recalculate()
    {
        var cnt = _items.Count(i => i.ProductId > 0);
        ItemCountText.Text = cnt == 1 ? "1 item" : $"{cnt} items";
        var tax = _items.Sum(i => i.TaxableAmount); var disc = _items.Sum(i => i.DiscountAmount);
        var cgst = _items.Sum(i => i.CGSTAmount); var sgst = _items.Sum(i => i.SGSTAmount); var igst = _items.Sum(i => i.IGSTAmount);
        var cess = _items.Sum(i => i.TaxAmount) - cgst - sgst - igst; var sub = tax + cgst + sgst + igst + cess;
        var ro = GSTCalculator.RoundOff(sub);
        TaxableText.Text = $"₹{tax:N2}"; DiscountText.Text = $"-₹{disc:N2}"; CGSTText.Text = $"₹{cgst:N2}"; SGSTText.Text = $"₹{sgst:N2}"; IGSTText.Text = $"₹{igst:N2}"; CessText.Text = $"₹{cess:N2}"; RoundText.Text = $"₹{ro:N2}"; GrandText.Text = $"₹{sub + ro:N2}";
    }

    /// <summary>
    /// Writes the form's rows and totals into the invoice and moves stock: out for a tax invoice,
    /// back in for a credit note, not at all for an estimate. Returns the movements made.
    /// </summary>
    private List<StockMovement> ApplyItems(IxsaRioDbContext db, SalesInvoice invoice)
    {
        // Example: a tax-invoice row of quantity 3 lowers CurrentStock by 3 and records -3 as
        // SaleOut. A credit-note row of 2 raises it by 2 as SalesReturnIn. Any other type gives 0
        // and moves no stock.
        var sign = invoice.InvoiceType == "TaxInvoice" ? -1 : invoice.InvoiceType == "CreditNote" ? 1 : 0;
        var movements = new List<StockMovement>();
        foreach (var item in _items)
        {
            // Each row is copied as computed on screen, so the saved amounts match what was shown.
            invoice.Items.Add(new SalesInvoiceItem { ProductId = item.ProductId, ProductName = item.ProductName, HSNCode = item.HSNCode, Quantity = item.Quantity, Unit = item.Unit, Rate = item.Rate, DiscountPercent = item.DiscountPercent, DiscountAmount = item.DiscountAmount, TaxableAmount = item.TaxableAmount, GSTRate = item.GSTRate, CessRate = item.CessRate, CGSTAmount = item.CGSTAmount, SGSTAmount = item.SGSTAmount, IGSTAmount = item.IGSTAmount, TotalAmount = item.TotalAmount });
            var product = db.Products.Find(item.ProductId);
            // A row whose product is not found is still saved but moves no stock. BalanceAfter is
            // the stock after this row, so two rows of one product record successive balances. A
            // new invoice still has Id 0 here, so ReferenceId stays null until OnSave fills it.
            if (product != null && sign != 0) { product.CurrentStock += sign * item.Quantity; var movement = new StockMovement { ProductId = item.ProductId, MovementType = sign < 0 ? "SaleOut" : "SalesReturnIn", Quantity = sign * item.Quantity, BalanceAfter = product.CurrentStock, ReferenceType = "SalesInvoice", ReferenceId = invoice.Id > 0 ? invoice.Id : null, CreatedBy = App.CurrentUser }; db.StockMovements.Add(movement); movements.Add(movement); }
        }
        invoice.IsInterState = _isInterState;
        invoice.TaxableAmount = _items.Sum(i => i.TaxableAmount); invoice.TotalCGST = _items.Sum(i => i.CGSTAmount); invoice.TotalSGST = _items.Sum(i => i.SGSTAmount); invoice.TotalIGST = _items.Sum(i => i.IGSTAmount);
        invoice.TotalCess = _items.Sum(i => i.TaxAmount) - invoice.TotalCGST - invoice.TotalSGST - invoice.TotalIGST;
        // SubTotal is the gross amount before discount, so SubTotal minus DiscountAmount equals
        // TaxableAmount.
        invoice.SubTotal = _items.Sum(i => i.Quantity * i.Rate); invoice.DiscountAmount = _items.Sum(i => i.DiscountAmount);
        var sub = invoice.TaxableAmount + invoice.TotalCGST + invoice.TotalSGST + invoice.TotalIGST + invoice.TotalCess;
        // Built the same way as the form's Recalculate, so the stored grand total matches the one
        // displayed.
        invoice.RoundOff = GSTCalculator.RoundOff(sub); invoice.GrandTotal = sub + invoice.RoundOff;
        return movements;
    }

    /// <summary>
    /// Requires a selected customer and at least one row. With no invoice type selected it falls
    /// back to "TaxInvoice".
    /// </summary>
    private void OnSave(object sender, RoutedEventArgs e)
    {
        if (CustomerCombo.SelectedItem is not Customer customer) { MessageBox.Show("Select a customer."); return; }
        if (_items.Count == 0) { MessageBox.Show("Add items."); return; }
        var type = (InvoiceTypeCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? "TaxInvoice";
        // A customer without a state leaves it empty, so the layouts print the company's state.
        var placeOfSupply = string.IsNullOrWhiteSpace(customer.State) ? null : customer.State;
        using var scope = App.Services.CreateScope(); var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        if (_editInvoiceId != null)
        {
            var invoice = db.SalesInvoices.Include(s => s.Items).FirstOrDefault(s => s.Id == _editInvoiceId);
            if (invoice == null) { MessageBox.Show("Invoice not found."); return; }
            // The previous save's stock is undone before the items are rebuilt, so stock moves by
            // the difference.
            ReverseStock(db, invoice.Id);
            // The old items are removed, and ApplyItems adds the form's rows in their place.
            db.SalesInvoiceItems.RemoveRange(invoice.Items.ToList());
            invoice.InvoiceType = type; invoice.CustomerId = customer.Id; invoice.PlaceOfSupply = placeOfSupply;
            invoice.InvoiceDate = InvoiceDatePicker.SelectedDate ?? DateTime.Today; invoice.DueDate = DueDatePicker.SelectedDate; invoice.Notes = NotesBox.Text.Trim(); invoice.EWayBillNumber = EWayBillBox.Text.Trim();
            ApplyItems(db, invoice);
            // AmountPaid carries over from receipts already taken.
            invoice.BalanceDue = Math.Max(0, invoice.GrandTotal - invoice.AmountPaid);
            // Example: a grand total of 1000 with 400 paid gives 600 due and "Partial". With 1200
            // paid the balance is clamped to 0 and the status is "Paid".
            invoice.PaymentStatus = invoice.BalanceDue <= 0 ? "Paid" : invoice.AmountPaid > 0 ? "Partial" : "Unpaid";
            db.SaveChanges(); _editInvoiceId = null;
            MessageBox.Show($"Invoice {invoice.InvoiceNumber} updated!\nTotal: ₹{invoice.GrandTotal:N2}", "Updated", MessageBoxButton.OK, MessageBoxImage.Information);
            OnBack(this, new RoutedEventArgs());
            return;
        }

        // A new number needs the active financial year, so without one nothing is saved.
        var fy = db.FinancialYears.FirstOrDefault(f => f.IsActive);
        if (fy == null) { MessageBox.Show("No active FY."); return; }
        // Without a company row or prefix, the prefix falls back to "YB".
        var company = db.Companies.FirstOrDefault(); var prefix = company?.InvoicePrefix ?? "YB";
        // For example prefix "YB", year "2024-25" and counter 7 give "YB/2024-25/0007".
        var invoiceNo = $"{prefix}/{fy.Name}/{fy.NextInvoiceNumber:D4}";
        var newInvoice = new SalesInvoice { InvoiceNumber = invoiceNo, InvoiceType = type, CustomerId = customer.Id, PlaceOfSupply = placeOfSupply, InvoiceDate = InvoiceDatePicker.SelectedDate ?? DateTime.Today, DueDate = DueDatePicker.SelectedDate, Notes = NotesBox.Text.Trim(), EWayBillNumber = EWayBillBox.Text.Trim(), FinancialYear = fy.Name, CreatedBy = App.CurrentUser };
        var newMovements = ApplyItems(db, newInvoice);
        // Nothing has been paid on a new invoice, so the whole total is due.
        newInvoice.BalanceDue = newInvoice.GrandTotal;
        // The counter increment is saved together with the invoice, so the next invoice gets the
        // next number.
        db.SalesInvoices.Add(newInvoice); fy.NextInvoiceNumber++; db.SaveChanges();
        // A new invoice has its Id only after the first save, so its movements are pointed at it here.
        foreach (var movement in newMovements) movement.ReferenceId = newInvoice.Id;
        // The second save runs only when stock movements were made.
        if (newMovements.Count > 0) db.SaveChanges();
        MessageBox.Show($"Invoice {invoiceNo} saved!\nTotal: ₹{newInvoice.GrandTotal:N2}", "Saved");
        OnBack(this, new RoutedEventArgs());
    }
}
