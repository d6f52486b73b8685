/*
 * Shows active customers in a grid with an optional search, and a side form for adding, editing
 * and soft-deleting one customer. _editingId links the form to a record: null makes Save insert, a
 * value makes Save update that id. Each handler opens its own service scope, and after a save or
 * delete the grid is requeried with the current search text. The form is shown or hidden by
 * setting the width of its column.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.Core.Models;
using IxsaRio.Core.Helpers;
using IxsaRio.Data;

namespace IxsaRio.App.Views.Customers;

public partial class CustomerListView : UserControl
{
    /// <summary>
    /// Id of the customer open in the form; null while adding a new one.
    /// </summary>
    private int? _editingId;

    public CustomerListView() { InitializeComponent();
        Loaded += (s, e) => LoadCustomers(); }

    private void LoadCustomers(string? search = null)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // Only IsActive rows are listed, so soft-deleted customers drop out.
        var q = db.Customers.Where(c => c.IsActive);
        if (!string.IsNullOrWhiteSpace(search))
        {
            // Name, company name and city are compared lower-cased on both sides, so "mum" finds
            // City "Mumbai"; phone, code and GSTIN are compared with the search text unchanged.
            var s = search.ToLower();
            q = q.Where(c => c.Name.ToLower().Contains(s) || c.Phone.Contains(search)
                || (c.CustomerCode != null && c.CustomerCode.Contains(search))
                || (c.CompanyName != null && c.CompanyName.ToLower().Contains(s))
                || (c.GSTIN != null && c.GSTIN.Contains(search))
                || (c.City != null && c.City.ToLower().Contains(s)));
        }

        // The list is materialised before the scope and its context are disposed.
        CustomerGrid.ItemsSource = q.OrderBy(c => c.Name).ToList();
    }

    /// <summary>
    /// Each text change runs a new query.
    /// </summary>
    private void OnSearch(object sender, TextChangedEventArgs e) => LoadCustomers(SearchBox.Text);

    private void OnAddCustomer(object sender, RoutedEventArgs e)
    {
        _editingId = null; ClearForm();
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // The code is shown in advance but is stored only when the saved record has no code yet.
        CodeBox.Text = DbInitializer.NextCustomerCode(db);
        FormTitle.Text = "New Customer";
        DeleteBtn.Visibility = Visibility.Collapsed;
        ShowForm();
    }

    private void OnEditCustomer(object sender, RoutedEventArgs e)
    {
        // The grid item is a copy from an earlier query; LoadForm only copies its values, and Save
        // reads the row again by id.
        if (CustomerGrid.SelectedItem is not Customer c) return;
        LoadForm(c);
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    private void LoadForm(Customer c)
    {
        _editingId = c.Id;
        FormTitle.Text = "Edit Customer";
        CodeBox.Text = c.CustomerCode ?? "";
        NameBox.Text = c.Name;
        CompanyNameBox.Text = c.CompanyName ?? "";
        ContactPersonBox.Text = c.ContactPerson ?? "";
        PhoneBox.Text = c.Phone;
        EmailBox.Text = c.Email;
        GSTINBox.Text = c.GSTIN;
        Address1Box.Text = c.AddressLine1;
        Address2Box.Text = c.AddressLine2;
        CityBox.Text = c.City;
        StateBox.Text = c.State;
        PinBox.Text = c.PinCode;
        StateCodeBox.Text = c.StateCode;
        // F2 gives two decimals, so 1500 shows as "1500.00".
        BalanceBox.Text = c.OpeningBalance.ToString("F2");
        CreditBox.Text = c.CreditLimit.ToString("F2");

        // The type is matched by the combo item's text. A stored type with no matching item leaves
        // no selection, so saving falls back to B2B or B2C from the GSTIN.
        CustomerTypeCombo.SelectedItem = null;
        foreach (ComboBoxItem item in CustomerTypeCombo.Items)
            if (item.Content?.ToString() == c.CustomerType) { CustomerTypeCombo.SelectedItem = item; break; }

        DeleteBtn.Visibility = Visibility.Visible;
        ShowForm();
    }

    private void OnSave(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(NameBox.Text))
        {
            MessageBox.Show("Name is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning); return;
        }
        // The trimmed phone must be exactly 10 characters long, so " 9876543210 " passes.
        if (string.IsNullOrWhiteSpace(PhoneBox.Text) || PhoneBox.Text.Trim().Length != 10)
        {
            MessageBox.Show("A valid 10-digit phone number is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning); return;
        }
        if (!string.IsNullOrWhiteSpace(GSTINBox.Text) && !GSTINValidator.IsValid(GSTINBox.Text))
        {
            MessageBox.Show("Invalid GSTIN format.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning); return;
        }

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        Customer c;
        if (_editingId.HasValue)
        {
            // Editing loads the tracked row by id so the assignments below become an update;
            // UpdatedAt and UpdatedBy are set only on edits and CreatedBy only on inserts.
            c = db.Customers.Find(_editingId.Value)!;
            c.UpdatedAt = DateTime.Now; c.UpdatedBy = App.CurrentUser;
        }
        else
        {
            c = new Customer { CreatedBy = App.CurrentUser };
            db.Customers.Add(c);
        }

        c.Name = NameBox.Text.Trim();
        c.CompanyName = CompanyNameBox.Text.Trim();
        c.ContactPerson = ContactPersonBox.Text.Trim();
        c.Phone = PhoneBox.Text.Trim();
        c.Email = EmailBox.Text.Trim();
        // A blank GSTIN is stored as null, and PAN is taken from the GSTIN again on every save.
        c.GSTIN = string.IsNullOrWhiteSpace(GSTINBox.Text) ? null : GSTINBox.Text.Trim();
        c.PAN = GSTINValidator.ExtractPAN(c.GSTIN);
        c.AddressLine1 = Address1Box.Text.Trim();
        c.AddressLine2 = Address2Box.Text.Trim();
        c.City = CityBox.Text.Trim();
        c.State = StateBox.Text.Trim();
        c.PinCode = PinBox.Text.Trim();
        // A typed state code is used; otherwise the state code is taken from the GSTIN.
        c.StateCode = string.IsNullOrWhiteSpace(StateCodeBox.Text)
                      ? GSTINValidator.ExtractStateCode(c.GSTIN)
                      : StateCodeBox.Text.Trim();
        // The combo's text is used; with no selection the type is B2B when a GSTIN is present and
        // B2C when it is not.
        c.CustomerType = (CustomerTypeCombo.SelectedItem as ComboBoxItem)?.Content?.ToString()
                         ?? (!string.IsNullOrWhiteSpace(c.GSTIN) ? "B2B" : "B2C");
        // An existing code is never overwritten; the code box only fills a blank one.
        if (string.IsNullOrWhiteSpace(c.CustomerCode))
            c.CustomerCode = CodeBox.Text.Trim();
        // TryParse leaves 0 on text it cannot parse, so "abc" saves an opening balance of 0.
        decimal.TryParse(BalanceBox.Text, out var ob); c.OpeningBalance = ob;
        decimal.TryParse(CreditBox.Text, out var cl); c.CreditLimit = cl;

        db.SaveChanges();
        HideForm();
        LoadCustomers(SearchBox.Text);
    }

    private void OnDelete(object sender, RoutedEventArgs e)
    {
        // Delete needs a record open for editing; the button is collapsed on the new-customer
        // form.
        if (!_editingId.HasValue) return;
        if (MessageBox.Show("Are you sure you want to delete this customer?", "Confirm",
            MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var c = db.Customers.Find(_editingId.Value);
        // Soft delete: the row stays in the table, flagged deleted and inactive, so the
        // active-only query no longer lists it.
        if (c != null) { c.IsDeleted = true; c.IsActive = false; c.UpdatedAt = DateTime.Now; db.SaveChanges(); }
        HideForm();
        LoadCustomers(SearchBox.Text);
    }

    private void OnCloseForm(object sender, RoutedEventArgs e) => HideForm();

    private void ShowForm()
    {
        FormPanel.Visibility = Visibility.Visible;
        // The form column is 420 wide when shown and 0 when hidden, which gives the grid the full
        // width.
        FormColumn.Width = new GridLength(420);
    }

    private void HideForm()
    {
        FormPanel.Visibility = Visibility.Collapsed;
        FormColumn.Width = new GridLength(0);
    }

    private void ClearForm()
    {
        CodeBox.Text = NameBox.Text = CompanyNameBox.Text = ContactPersonBox.Text =
        PhoneBox.Text = EmailBox.Text = GSTINBox.Text = Address1Box.Text =
        Address2Box.Text = CityBox.Text = StateBox.Text = PinBox.Text = StateCodeBox.Text = "";
        BalanceBox.Text = "0"; CreditBox.Text = "0";
        // A new form starts with the first customer type selected and both amounts at "0".
        CustomerTypeCombo.SelectedIndex = 0;
    }
}
