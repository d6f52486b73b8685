/*
 * Lists purchase bills and lets the user create, edit or delete them, switching between a list
 * panel and an entry form on the same control. The list is filtered by a date range and a search
 * text. The form keeps its state in the fields: the grid rows, the products and vendors loaded for
 * pickers, the inter-state flag and the id of the bill being edited. OnNewPurchase or
 * LoadPurchaseForEdit must fill these before rows are edited or saved. Saving writes the bill and
 * its lines, raises product stock and logs stock movements keyed by "PurchaseInvoice" and the bill
 * id; edit and delete find those movements and undo them first.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.App.Views.Sales;
using IxsaRio.Core.Helpers;
using IxsaRio.Core.Models;
using IxsaRio.Data;
namespace IxsaRio.App.Views.Purchase;
public partial class PurchaseListView : UserControl
{
    /// <summary>
    /// Rows bound to ItemsGrid. Each form opening replaces this with a new collection, so
    /// ItemsGrid.ItemsSource is reassigned right after; the grid would otherwise keep showing the
    /// old rows.
    /// </summary>
    private ObservableCollection<InvoiceItemRow> _items = new();
    private List<Product> _products = new();
    /// <summary>
    /// GST mode applied to every row and to new rows; set from the vendor in OnVendorChanged or
    /// copied from the stored bill when editing.
    /// </summary>
    private bool _isInterState;
    private List<Vendor> _allVendors = new();
    /// <summary>
    /// Null means OnSave creates a new bill; a value means it updates that bill. OnNewPurchase
    /// clears it and a successful update resets it.
    /// </summary>
    private int? _editInvoiceId;

    public PurchaseListView()
    {
        InitializeComponent();
        // Runs on every Loaded event, so the list is requeried each time the control is shown
        // again.
        Loaded += (s, e) => LoadList();
        // Default range is the current month to date, e.g. with today on the 18th, the 1st through
        // the 18th.
        FromDate.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        ToDate.SelectedDate = DateTime.Today;
        PurchaseDatePicker.SelectedDate = DateTime.Today;
    }

    private void LoadList(string? search = null)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var items = db.PurchaseInvoices.Include(p => p.Vendor).AsQueryable();
        if (FromDate.SelectedDate != null) items = items.Where(p => p.InvoiceDate >= FromDate.SelectedDate.Value);
        // The end date is pushed one day forward so that bills stamped with a time on the chosen
        // day are included. A bill dated the next day stays out.
        if (ToDate.SelectedDate != null) items = items.Where(p => p.InvoiceDate < ToDate.SelectedDate.Value.AddDays(1));
        // Both sides are lowered so the match ignores case; a search matches either the bill
        // number or the vendor name.
        if (!string.IsNullOrWhiteSpace(search)) { var s = search.ToLower(); items = items.Where(p => p.InvoiceNumber.ToLower().Contains(s) || p.Vendor.Name.ToLower().Contains(s)); }
        var list = items.OrderByDescending(p => p.InvoiceDate).ToList();
        PurchaseGrid.ItemsSource = list;
        // The total covers only the bills that passed the filters, not every purchase.
        TotalText.Text = $"Total: ₹{list.Sum(p => p.GrandTotal):N2}";
    }

    private void OnSearch(object sender, TextChangedEventArgs e) => LoadList(SearchBox.Text);
    private void OnFilter(object sender, RoutedEventArgs e) => LoadList(SearchBox.Text);

    private void OnNewPurchase(object sender, RoutedEventArgs e)
    {
        _editInvoiceId = null;
        ListPanel.Visibility = Visibility.Collapsed;
        FormPanel.Visibility = Visibility.Visible;
        PurchaseFormTitle.Text = "New Purchase Entry";
        PurchaseNumberBadge.Visibility = Visibility.Collapsed;
        PurchaseNumberLabel.Text = "";

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        _allVendors = db.Vendors.Where(v => v.IsActive).OrderBy(v => v.Name).ToList();
        VendorCombo.ItemsSource = _allVendors;
        _products = db.Products.Include(p => p.GSTSlab).Include(p => p.HSNCode).Include(p => p.Unit).Where(p => p.IsActive).OrderBy(p => p.Name).ToList();
        ProductColumn.ItemsSource = _products;
        _items = new ObservableCollection<InvoiceItemRow>();
        ItemsGrid.ItemsSource = _items;
        VendorInvBox.Text = ""; PurchaseNotesBox.Text = "";
        PurchaseDatePicker.SelectedDate = DateTime.Today;
        Recalculate();
    }

    private void OnVendorSearch(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Navigation keys are ignored so that confirming or leaving the combo does not refilter
        // the list and reopen the drop-down.
        if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Escape || e.Key == System.Windows.Input.Key.Tab) return;
        var text = VendorCombo.Text;
        // An empty text restores the full vendor list. Name and code match without regard to case,
        // while phone uses a plain Contains; typing "98" shows any vendor whose phone contains
        // those digits.
        VendorCombo.ItemsSource = string.IsNullOrWhiteSpace(text) ? _allVendors : _allVendors.Where(v => v.Name.Contains(text, StringComparison.OrdinalIgnoreCase) || (v.VendorCode != null && v.VendorCode.Contains(text, StringComparison.OrdinalIgnoreCase)) || (v.Phone != null && v.Phone.Contains(text))).ToList();
        VendorCombo.IsDropDownOpen = true;
    }

    private void OnEditPurchaseClick(object sender, RoutedEventArgs e) { if (sender is Button { Tag: int id }) LoadPurchaseForEdit(id); }
    private void OnDeletePurchaseClick(object sender, RoutedEventArgs e) { if (sender is Button { Tag: int id }) DeletePurchaseInvoice(id); }

    private void LoadPurchaseForEdit(int id)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // Items are loaded with the bill because the rows below are rebuilt from them.
        var invoice = db.PurchaseInvoices.Include(p => p.Items).FirstOrDefault(p => p.Id == id);
        if (invoice == null) return;
        _editInvoiceId = id;
        // The stored inter-state flag is used, so the rows keep the saved bill's tax split until
        // the vendor changes.
        _isInterState = invoice.IsInterState;

        _allVendors = db.Vendors.Where(v => v.IsActive).OrderBy(v => v.Name).ToList();
        VendorCombo.ItemsSource = _allVendors;
        _products = db.Products.Include(p => p.GSTSlab).Include(p => p.HSNCode).Include(p => p.Unit).Where(p => p.IsActive).OrderBy(p => p.Name).ToList();
        ProductColumn.ItemsSource = _products;

        ListPanel.Visibility = Visibility.Collapsed;
        FormPanel.Visibility = Visibility.Visible;
        PurchaseFormTitle.Text = "Edit Purchase";
        PurchaseNumberLabel.Text = invoice.InvoiceNumber;
        PurchaseNumberBadge.Visibility = Visibility.Visible;
        PurchaseDatePicker.SelectedDate = invoice.InvoiceDate;
        VendorInvBox.Text = invoice.VendorInvoiceNumber ?? "";
        // Picks the vendor object from the list just loaded, so the combo gets an item it actually
        // holds; if the vendor is no longer active, nothing is selected.
        VendorCombo.SelectedItem = (VendorCombo.ItemsSource as List<Vendor>)?.FirstOrDefault(v => v.Id == invoice.VendorId);

        _items = new ObservableCollection<InvoiceItemRow>();
        // Rows are ordered by line id to keep their saved order, and SrNo is numbered 1, 2, 3 as
        // they are added.
        foreach (var item in invoice.Items.OrderBy(i => i.Id))
        {
            // Product name, HSN, unit and GST rate come from the saved line, not the current
            // product, so editing keeps the bill's original figures.
            var row = new InvoiceItemRow { SrNo = _items.Count + 1, ProductId = item.ProductId, ProductName = item.ProductName, HSNCode = item.HSNCode, Unit = item.Unit, GSTRate = item.GSTRate, IsInterState = invoice.IsInterState };
            row.Quantity = item.Quantity; row.Rate = item.Rate; row.DiscountPercent = item.DiscountPercent;
            _items.Add(row);
        }
        ItemsGrid.ItemsSource = _items;
        Recalculate();
    }

    private void DeletePurchaseInvoice(int id)
    {
        // Nothing changes unless the user answers Yes.
        if (MessageBox.Show("Delete this purchase? Stock will be reversed and linked payments will be unlinked.", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var invoice = db.PurchaseInvoices.Include(p => p.Items).FirstOrDefault(p => p.Id == id);
        if (invoice == null) return;
        var movements = db.StockMovements.Where(sm => sm.ReferenceType == "PurchaseInvoice" && sm.ReferenceId == id).ToList();
        // Each movement's quantity is taken back off the product stock; e.g. a movement of 10 on a
        // product with 25 in stock leaves 15.
        foreach (var sm in movements) { var p = db.Products.Find(sm.ProductId); if (p != null) p.CurrentStock -= sm.Quantity; }
        db.StockMovements.RemoveRange(movements);
        // Payments survive the delete; only their link to this bill is cleared.
        foreach (var pay in db.PaymentsOut.Where(p => p.PurchaseInvoiceId == id).ToList()) pay.PurchaseInvoiceId = null;
        db.PurchaseInvoiceItems.RemoveRange(invoice.Items.ToList());
        // The lines are removed, but the bill row is only marked deleted, so its number stays in
        // the table.
        invoice.IsDeleted = true;
        db.SaveChanges();
        MessageBox.Show($"Purchase {invoice.InvoiceNumber} deleted.", "Deleted", MessageBoxButton.OK, MessageBoxImage.Information);
        LoadList(SearchBox.Text);
    }

    /// <summary>
    /// Returns to the list and requeries it with the current search, so saved changes show up.
    /// </summary>
    private void OnBack(object sender, RoutedEventArgs e) { FormPanel.Visibility = Visibility.Collapsed; ListPanel.Visibility = Visibility.Visible; LoadList(SearchBox.Text); }

    private void OnVendorChanged(object sender, SelectionChangedEventArgs e)
    {
        if (VendorCombo.SelectedItem is not Vendor vendor) return;
        using var scope = App.Services.CreateScope(); var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var company = db.Companies.FirstOrDefault();
        // The company state comes from the first company row; if there is none, a null state is
        // passed to the calculator.
        _isInterState = GSTCalculator.DetermineIsInterState(company?.StateCode, vendor.StateCode);
        // Every existing row is switched to the new mode and recomputed before the totals are
        // refreshed.
        foreach (var item in _items) { item.IsInterState = _isInterState; item.Recalculate(); }
        Recalculate();
    }

    /// <summary>
    /// New row starts at quantity 1 with the next serial number; it has no product until one is
    /// picked in the grid.
    /// </summary>
    private void OnAddItem(object sender, RoutedEventArgs e) => _items.Add(new InvoiceItemRow { SrNo = _items.Count + 1, Quantity = 1, IsInterState = _isInterState });

    private void OnItemChanged(object sender, DataGridCellEditEndingEventArgs e)
    {
        // CellEditEnding fires before the edited value is written to the row, so the work is
        // queued on the dispatcher to run after the row holds the new ProductId.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (e.Row.Item is InvoiceItemRow row)
            {
                var product = _products.FirstOrDefault(p => p.Id == row.ProductId);
                // Product details and purchase price are filled only when the chosen product
                // differs from the row's name. Editing quantity or rate on a row already set
                // therefore keeps a rate the user typed instead of resetting it to PurchasePrice.
                if (product != null && row.ProductName != product.Name) { row.ProductName = product.Name; row.HSNCode = product.HSNCode?.Code; row.Unit = product.Unit?.ShortName; row.GSTRate = product.GSTSlab.Rate; row.Rate = product.PurchasePrice; row.IsInterState = _isInterState; row.Recalculate(); }
                Recalculate();
            }
        }));
    }

    private void Recalculate()
    {
        // Only rows with a product chosen are counted; blank rows still add to the amounts below.
        var cnt = _items.Count(i => i.ProductId > 0);
        ItemCountPurchaseText.Text = cnt == 1 ? "1 item" : $"{cnt} items";
        var tax = _items.Sum(i => i.TaxableAmount); var disc = _items.Sum(i => i.DiscountAmount);
        var cgst = _items.Sum(i => i.CGSTAmount); var sgst = _items.Sum(i => i.SGSTAmount); var igst = _items.Sum(i => i.IGSTAmount);
        // Grand total is taxable amount plus all GST plus the round-off; e.g. taxable 1000 with
        // CGST 90 and SGST 90 gives 1180 before round-off.
        var totalTax = cgst + sgst + igst; var sub = tax + totalTax;
        var ro = GSTCalculator.RoundOff(sub);
        TaxableText.Text = $"₹{tax:N2}"; PDiscountText.Text = $"-₹{disc:N2}"; PCGSTText.Text = $"₹{cgst:N2}"; PSGSTText.Text = $"₹{sgst:N2}"; PIGSTText.Text = $"₹{igst:N2}"; RoundText.Text = $"₹{ro:N2}"; GrandText.Text = $"₹{sub + ro:N2}";
    }

    private void OnSave(object sender, RoutedEventArgs e)
    {
        if (VendorCombo.SelectedItem is not Vendor vendor) { MessageBox.Show("Select a vendor."); return; }
        if (_items.Count == 0) { MessageBox.Show("Add items."); return; }
        using var scope = App.Services.CreateScope(); var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        if (_editInvoiceId != null)
        {
            // ── Update mode ──
            var invoice = db.PurchaseInvoices.Include(p => p.Items).FirstOrDefault(p => p.Id == _editInvoiceId);
            if (invoice == null) { MessageBox.Show("Purchase not found."); return; }
            // Update undoes the old stock effect and then applies the new lines. A bill that had
            // 10 units and now has 12 first takes 10 off and then adds 12, for a net gain of 2.
            var oldMovements = db.StockMovements.Where(sm => sm.ReferenceType == "PurchaseInvoice" && sm.ReferenceId == _editInvoiceId).ToList();
            foreach (var sm in oldMovements) { var p = db.Products.Find(sm.ProductId); if (p != null) p.CurrentStock -= sm.Quantity; }
            db.StockMovements.RemoveRange(oldMovements);
            db.PurchaseInvoiceItems.RemoveRange(invoice.Items.ToList());
            decimal tax = 0, cgst = 0, sgst = 0, igst = 0;
            foreach (var item in _items)
            {
                invoice.Items.Add(new PurchaseInvoiceItem { ProductId = item.ProductId, ProductName = item.ProductName, HSNCode = item.HSNCode, Quantity = item.Quantity, Unit = item.Unit, Rate = item.Rate, DiscountPercent = item.DiscountPercent, DiscountAmount = item.DiscountAmount, TaxableAmount = item.TaxableAmount, GSTRate = item.GSTRate, CGSTAmount = item.CGSTAmount, SGSTAmount = item.SGSTAmount, IGSTAmount = item.IGSTAmount, TotalAmount = item.TotalAmount, CreatedBy = App.CurrentUser });
                tax += item.TaxableAmount; cgst += item.CGSTAmount; sgst += item.SGSTAmount; igst += item.IGSTAmount;
                var product = db.Products.Find(item.ProductId);
                // The bill already has an id, so the new movements can be linked to it at once.
                if (product != null) { product.CurrentStock += item.Quantity; db.StockMovements.Add(new StockMovement { ProductId = item.ProductId, MovementType = "PurchaseIn", Quantity = item.Quantity, BalanceAfter = product.CurrentStock, ReferenceType = "PurchaseInvoice", ReferenceId = invoice.Id, CreatedBy = App.CurrentUser }); }
            }
            invoice.VendorInvoiceNumber = VendorInvBox.Text.Trim(); invoice.InvoiceDate = PurchaseDatePicker.SelectedDate ?? DateTime.Today;
            invoice.VendorId = vendor.Id; invoice.IsInterState = _isInterState;
            invoice.TaxableAmount = tax; invoice.TotalCGST = cgst; invoice.TotalSGST = sgst; invoice.TotalIGST = igst; invoice.TotalTax = cgst + sgst + igst;
            // SubTotal is the gross amount before discount, e.g. 3 at 100 gives 300 even with a
            // discount on that line.
            invoice.SubTotal = _items.Sum(i => i.Quantity * i.Rate); invoice.DiscountAmount = _items.Sum(i => i.DiscountAmount);
            var sub = tax + invoice.TotalTax; invoice.RoundOff = GSTCalculator.RoundOff(sub); invoice.GrandTotal = sub + invoice.RoundOff;
            // Amount paid is kept from the stored bill. With a total of 1000 and 400 paid, 600 is
            // due and the status is Partial; with 1200 paid, the balance is clamped to 0 and the
            // status is Paid.
            invoice.BalanceDue = Math.Max(0, invoice.GrandTotal - invoice.AmountPaid);
            invoice.PaymentStatus = invoice.BalanceDue <= 0 ? "Paid" : invoice.AmountPaid > 0 ? "Partial" : "Unpaid";
            db.SaveChanges(); _editInvoiceId = null;
            MessageBox.Show($"Purchase {invoice.InvoiceNumber} updated!\nTotal: ₹{invoice.GrandTotal:N2}", "Updated", MessageBoxButton.OK, MessageBoxImage.Information);
            OnBack(this, new RoutedEventArgs());
            return;
        }

        // ── New mode ──
        var fy = db.FinancialYears.FirstOrDefault(f => f.IsActive);
        // A new bill needs an active financial year for its number and its FinancialYear field.
        if (fy == null) { MessageBox.Show("No active FY."); return; }
        var company = db.Companies.FirstOrDefault(); var prefix = company?.InvoicePrefix ?? "YB";
        // The counter is padded to four digits, so a NextPurchaseNumber of 7 becomes 0007 after
        // the prefix, "P" and the year name.
        var purchaseNo = $"{prefix}/P/{fy.Name}/{fy.NextPurchaseNumber:D4}";
        var newInvoice = new PurchaseInvoice { InvoiceNumber = purchaseNo, VendorInvoiceNumber = VendorInvBox.Text.Trim(), InvoiceDate = PurchaseDatePicker.SelectedDate ?? DateTime.Today, VendorId = vendor.Id, IsInterState = _isInterState, FinancialYear = fy.Name, CreatedBy = App.CurrentUser };
        decimal newTax = 0, newCgst = 0, newSgst = 0, newIgst = 0;
        var newMovements = new List<StockMovement>();
        foreach (var item in _items)
        {
            newInvoice.Items.Add(new PurchaseInvoiceItem { ProductId = item.ProductId, ProductName = item.ProductName, HSNCode = item.HSNCode, Quantity = item.Quantity, Unit = item.Unit, Rate = item.Rate, DiscountPercent = item.DiscountPercent, DiscountAmount = item.DiscountAmount, TaxableAmount = item.TaxableAmount, GSTRate = item.GSTRate, CGSTAmount = item.CGSTAmount, SGSTAmount = item.SGSTAmount, IGSTAmount = item.IGSTAmount, TotalAmount = item.TotalAmount, CreatedBy = App.CurrentUser });
            newTax += item.TaxableAmount; newCgst += item.CGSTAmount; newSgst += item.SGSTAmount; newIgst += item.IGSTAmount;
            var product = db.Products.Find(item.ProductId);
            // Movements are kept in a separate list because their ReferenceId can only be set once
            // the bill has an id.
            if (product != null) { product.CurrentStock += item.Quantity; var movement = new StockMovement { ProductId = item.ProductId, MovementType = "PurchaseIn", Quantity = item.Quantity, BalanceAfter = product.CurrentStock, ReferenceType = "PurchaseInvoice", CreatedBy = App.CurrentUser }; db.StockMovements.Add(movement); newMovements.Add(movement); }
        }
        newInvoice.TaxableAmount = newTax; newInvoice.TotalCGST = newCgst; newInvoice.TotalSGST = newSgst; newInvoice.TotalIGST = newIgst; newInvoice.TotalTax = newCgst + newSgst + newIgst;
        newInvoice.SubTotal = _items.Sum(i => i.Quantity * i.Rate); newInvoice.DiscountAmount = _items.Sum(i => i.DiscountAmount);
        // A new bill has nothing paid, so the whole grand total is due.
        var newSub = newTax + newInvoice.TotalTax; newInvoice.RoundOff = GSTCalculator.RoundOff(newSub); newInvoice.GrandTotal = newSub + newInvoice.RoundOff; newInvoice.BalanceDue = newInvoice.GrandTotal;
        // The counter is raised in the same save as the bill, so the next bill gets the next
        // number.
        db.PurchaseInvoices.Add(newInvoice); fy.NextPurchaseNumber++; db.SaveChanges();
        // The first save gave the bill its id; the second save writes it to the movements. Without
        // it they would have no ReferenceId, and a later edit or delete would not find them to
        // reverse.
        foreach (var movement in newMovements) movement.ReferenceId = newInvoice.Id;
        if (newMovements.Count > 0) db.SaveChanges();
        MessageBox.Show($"Purchase {purchaseNo} saved!\nTotal: ₹{newInvoice.GrandTotal:N2}", "Saved");
        OnBack(this, new RoutedEventArgs());
    }
}
