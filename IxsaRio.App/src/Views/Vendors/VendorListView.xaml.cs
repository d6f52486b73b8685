/*
 * Lists active vendors in a grid with live search, and adds, edits or soft-deletes them through a
 * side form that opens by widening a column. Each operation opens its own scope and DbContext and
 * disposes it before returning, so the grid holds entities detached from any context. _editingId
 * links the form to a record: null means a new vendor, and a value means the selected one is being
 * edited or deleted. Save and delete both hide the form and reload the grid with the current
 * search text.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.Core.Helpers;
using IxsaRio.Core.Models;
using IxsaRio.Data;

namespace IxsaRio.App.Views.Vendors;

public partial class VendorListView : UserControl
{
    /// <summary>
    /// Set by OnEdit and cleared by OnAdd, then read by OnSave and OnDelete. HideForm leaves it
    /// unchanged.
    /// </summary>
    private int? _editingId;

    public VendorListView()
    {
        InitializeComponent();
        // Loaded can fire again when the control re-enters the visual tree, and each time the grid
        // is reloaded without a search filter.
        Loaded += (_, _) => LoadData();
    }

    private void LoadData(string? search = null)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        // OnDelete clears IsActive, so this filter hides soft-deleted vendors.
        var query = db.Vendors.Where(v => v.IsActive);
        if (!string.IsNullOrWhiteSpace(search))
        {
            // Name and City are matched case-insensitively by lowering both sides; Phone and GSTIN
            // are matched as typed.
            var s = search.ToLower();
            query = query.Where(v => v.Name.ToLower().Contains(s) || v.Phone.Contains(search)
                || (v.GSTIN != null && v.GSTIN.Contains(search)) || (v.City != null && v.City.ToLower().Contains(s)));
        }
        // ToList runs the query before the scope is disposed, which the grid binding depends on.
        VendorGrid.ItemsSource = query.OrderBy(v => v.Name).ToList();
    }

    /// <summary>
    /// Each keystroke runs a new database query.
    /// </summary>
    private void OnSearch(object sender, TextChangedEventArgs e) => LoadData(SearchBox.Text);

    private void OnAdd(object sender, RoutedEventArgs e)
    {
        _editingId = null;
        ClearForm();
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // The code is chosen when the form opens, and OnSave stores it only if the vendor has no
        // code yet.
        CodeBox.Text = DbInitializer.NextVendorCode(db);
        FormTitle.Text = "New Vendor";
        DeleteBtn.Visibility = Visibility.Collapsed;
        ShowForm();
    }

    private void OnEdit(object sender, RoutedEventArgs e)
    {
        // With nothing selected the form stays as it is.
        if (VendorGrid.SelectedItem is not Vendor v) return;
        _editingId = v.Id;
        FormTitle.Text = "Edit Vendor";
        CodeBox.Text = v.VendorCode ?? "";
        NameBox.Text = v.Name;
        PhoneBox.Text = v.Phone;
        EmailBox.Text = v.Email;
        CompanyNameBox.Text = v.CompanyName ?? "";
        ContactPersonBox.Text = v.ContactPerson ?? "";
        
        GSTINBox.Text = v.GSTIN;
        Address1Box.Text = v.AddressLine1;
        Address2Box.Text = v.AddressLine2;
        CityBox.Text = v.City;
        StateBox.Text = v.State;
        PinBox.Text = v.PinCode;
        StateCodeBox.Text = v.StateCode;
        // Formats the balance with two decimals, so 1500 appears as "1500.00".
        BalanceBox.Text = v.OpeningBalance.ToString("F2");
        DeleteBtn.Visibility = Visibility.Visible;
        ShowForm();
    }

    private void OnSave(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(NameBox.Text))
        { MessageBox.Show("Name is required."); return; }
        // Only the trimmed length is tested, so " 9876543210 " passes.
        if (string.IsNullOrWhiteSpace(PhoneBox.Text) || PhoneBox.Text.Trim().Length != 10)
        { MessageBox.Show("Valid 10-digit phone required."); return; }

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        Vendor vendor;
        if (_editingId.HasValue)
        {
            // The vendor is loaded again into this new context. The null-forgiving operator
            // assumes the row still exists.
            vendor = db.Vendors.Find(_editingId.Value)!;
            vendor.UpdatedAt = DateTime.Now;
            vendor.UpdatedBy = App.CurrentUser;
        }
        else
        {
            vendor = new Vendor { CreatedBy = App.CurrentUser };
            db.Vendors.Add(vendor);
        }
        vendor.Name = NameBox.Text.Trim();
        vendor.Phone = PhoneBox.Text.Trim();
        vendor.CompanyName = CompanyNameBox.Text.Trim();
        vendor.ContactPerson = ContactPersonBox.Text.Trim();
        
        vendor.Email = EmailBox.Text.Trim();
        // A blank GSTIN is stored as null, and the PAN and the fallback state code are then
        // derived from that null.
        vendor.GSTIN = string.IsNullOrWhiteSpace(GSTINBox.Text) ? null : GSTINBox.Text.Trim();
        vendor.PAN = GSTINValidator.ExtractPAN(vendor.GSTIN);
        vendor.AddressLine1 = Address1Box.Text.Trim();
        vendor.AddressLine2 = Address2Box.Text.Trim();
        vendor.City = CityBox.Text.Trim();
        vendor.State = StateBox.Text.Trim();
        vendor.PinCode = PinBox.Text.Trim();
        // A typed state code takes priority, and only an empty box falls back to the code taken
        // from the GSTIN.
        vendor.StateCode = !string.IsNullOrWhiteSpace(StateCodeBox.Text) ? StateCodeBox.Text.Trim() : GSTINValidator.ExtractStateCode(vendor.GSTIN);
        // A vendor code is assigned only once, so editing CodeBox for an existing coded vendor has
        // no effect.
        if (string.IsNullOrWhiteSpace(vendor.VendorCode)) vendor.VendorCode = CodeBox.Text.Trim();
        // An unparseable entry sets bal to 0, so "abc" saves an opening balance of 0.
        decimal.TryParse(BalanceBox.Text, out var bal); vendor.OpeningBalance = bal;

        db.SaveChanges();
        HideForm();
        LoadData(SearchBox.Text);
    }

    private void OnDelete(object sender, RoutedEventArgs e)
    {
        if (_editingId == null) return;
        if (MessageBox.Show("Delete this vendor?", "Confirm", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var v = db.Vendors.Find(_editingId.Value);
        // The row is kept and only flagged. If no row is found, nothing is saved but the form
        // still closes.
        if (v != null) { v.IsDeleted = true; v.IsActive = false; db.SaveChanges(); }
        HideForm();
        LoadData(SearchBox.Text);
    }

    private void OnCloseForm(object sender, RoutedEventArgs e) => HideForm();
    /// <summary>
    /// The form column is 420 units wide when open and 0 when closed, which collapses it.
    /// </summary>
    private void ShowForm() { FormPanel.Visibility = Visibility.Visible; FormColumn.Width = new GridLength(420); }
    private void HideForm() { FormPanel.Visibility = Visibility.Collapsed; FormColumn.Width = new GridLength(0); }
    /// <summary>
    /// Balance resets to "0" rather than blank, so a new vendor saved untouched gets an opening
    /// balance of 0.
    /// </summary>
    private void ClearForm() { NameBox.Text = PhoneBox.Text = EmailBox.Text = GSTINBox.Text =
        CompanyNameBox.Text = ContactPersonBox.Text =
        Address1Box.Text = Address2Box.Text = CityBox.Text = StateBox.Text = PinBox.Text = StateCodeBox.Text = ""; BalanceBox.Text = "0"; CodeBox.Text = ""; }
}
