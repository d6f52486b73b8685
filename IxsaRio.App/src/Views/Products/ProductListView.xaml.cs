/*
 * Shows active products in a grid, filtered by search text and category and sorted by a chosen
 * key, with a side form to add, edit or soft-delete a product. Each load, save and delete opens
 * its own DI scope and database context, so no tracked entity outlives one call, and the grid
 * holds plain copies. The nullable _editingId links the form to the database: OnAdd clears it,
 * OnEdit sets it from the selected row, and OnSave and OnDelete read it to choose between insert,
 * update and delete. After a save or delete the form is hidden and the grid reloaded with the
 * current search text.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.Core.Models;
using IxsaRio.Data;

namespace IxsaRio.App.Views.Products;

public partial class ProductListView : UserControl
{
    /// <summary>
    /// Id of the product open in the form. Null means the form creates a new product, and save and
    /// delete both branch on it.
    /// </summary>
    private int? _editingId;

    public ProductListView()
    {
        InitializeComponent();
        // Dropdowns are filled before the grid, so the edit form's combos already hold items when
        // a row is opened.
        Loaded += (s, e) => { LoadDropdowns(); LoadData(); };
    }

    private void LoadDropdowns()
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // The active-slab filter runs in the database, and sorting by Rate happens in memory after
        // AsEnumerable.
        GSTSlabCombo.ItemsSource = db.GSTSlabs.Where(g => g.IsActive).AsEnumerable().OrderBy(g => g.Rate).ToList();
        HSNCombo.ItemsSource = db.HSNCodes.OrderBy(h => h.Code).ToList();
        UnitCombo.ItemsSource = db.Units.OrderBy(u => u.Name).ToList();
        var cats = db.Categories.OrderBy(c => c.Name).ToList();
        CategoryCombo.ItemsSource = cats;

        // Populate filter dropdown
        foreach (var cat in cats)
        {
            // Each filter item carries the category Id in Tag. LoadData filters only when that Tag
            // is a positive int, so any other item, or no selection, shows every category.
            FilterCategoryCombo.Items.Add(new ComboBoxItem { Content = cat.Name, Tag = cat.Id });
        }
    }

    private void LoadData(string? search = null)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var q = db.Products.Include(p => p.GSTSlab).Include(p => p.HSNCode).Include(p => p.Unit).Include(p => p.Category)
            .Where(p => p.IsActive).AsEnumerable();

        if (!string.IsNullOrWhiteSpace(search))
        {
            // Name and item code match case-insensitively. The barcode is matched as typed.
            var s = search.ToLower();
            q = q.Where(p => p.Name.ToLower().Contains(s) || (p.ItemCode != null && p.ItemCode.ToLower().Contains(s)) || (p.Barcode != null && p.Barcode.Contains(search)));
        }

        // The null-conditional checks cover a call made before these controls have been created.
        var catItem = FilterCategoryCombo?.SelectedItem as ComboBoxItem;
        if (catItem?.Tag is int catId && catId > 0)
            q = q.Where(p => p.CategoryId == catId);

        var sortItem = SortCombo?.SelectedItem as ComboBoxItem;
        // Example: a sort item tagged "PriceDesc" puts the highest SellingPrice first. No
        // selection or an unknown tag falls back to name A–Z.
        var sortTag = sortItem?.Tag?.ToString() ?? "NameAsc";
        var items = sortTag switch
        {
            "NameDesc" => q.OrderByDescending(p => p.Name),
            "PriceAsc" => q.OrderBy(p => p.SellingPrice),
            "PriceDesc" => q.OrderByDescending(p => p.SellingPrice),
            "StockAsc" => q.OrderBy(p => p.CurrentStock),
            "StockDesc" => q.OrderByDescending(p => p.CurrentStock),
            _ => q.OrderBy(p => p.Name),
        };

        ProductGrid.ItemsSource = items.ToList();
    }

    private void OnFilterChanged(object sender, SelectionChangedEventArgs e)
    {
        // Returns while any of these controls is still null, which can happen when a selection
        // change fires before the XAML has assigned them.
        if (FilterCategoryCombo == null || SortCombo == null || ProductGrid == null) return;
        LoadData(SearchBox?.Text);
    }

    /// <summary>
    /// Every keystroke reloads the list from the database.
    /// </summary>
    private void OnSearch(object sender, TextChangedEventArgs e) => LoadData(SearchBox.Text);

    private void OnAdd(object sender, RoutedEventArgs e)
    {
        // Clearing the Id makes OnSave insert a new product instead of updating one.
        _editingId = null;
        ClearForm();
        FormTitle.Text = "New Product";
        DeleteBtn.Visibility = Visibility.Collapsed;
        ShowForm();
    }

    private void OnEdit(object sender, RoutedEventArgs e)
    {
        if (ProductGrid.SelectedItem is not Product prod) return;
        _editingId = prod.Id;
        FormTitle.Text = "Edit Product";

        NameBox.Text = prod.Name;
        CodeBox.Text = prod.ItemCode;
        BarcodeBox.Text = prod.Barcode;
        // Numbers are shown with two decimals, so 12.5 appears as "12.50".
        PurchasePriceBox.Text = prod.PurchasePrice.ToString("F2");
        SellingPriceBox.Text = prod.SellingPrice.ToString("F2");
        OpeningStockBox.Text = prod.OpeningStock.ToString("F2");
        LowStockBox.Text = prod.LowStockThreshold.ToString("F2");
        DiscountBox.Text = prod.DefaultDiscount.ToString("F2");

        // The last product's choices are cleared first, so a product without a unit, category or
        // HSN code saves none. SelectedValue is set next, then the matching item is also selected
        // explicitly by Id.
        GSTSlabCombo.SelectedIndex = -1; HSNCombo.SelectedIndex = -1; UnitCombo.SelectedIndex = -1; CategoryCombo.SelectedIndex = -1;
        GSTSlabCombo.SelectedValue = prod.GSTSlabId;

        // Select dropdowns
        foreach (var item in GSTSlabCombo.Items)
            if (item is GSTSlab g && g.Id == prod.GSTSlabId) { GSTSlabCombo.SelectedItem = item; break; }
        // Unit, category and HSN are optional. If no item matches, the combo stays empty and
        // OnSave stores null.
        foreach (var item in UnitCombo.Items)
            if (item is UnitOfMeasurement u && u.Id == prod.UnitId) { UnitCombo.SelectedItem = item; break; }
        foreach (var item in CategoryCombo.Items)
            if (item is Category c && c.Id == prod.CategoryId) { CategoryCombo.SelectedItem = item; break; }
        foreach (var item in HSNCombo.Items)
            if (item is HSNCode h && h.Id == prod.HSNCodeId) { HSNCombo.SelectedItem = item; break; }

        DeleteBtn.Visibility = Visibility.Visible;
        ShowForm();
    }

    private void OnSave(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(NameBox.Text)) { MessageBox.Show("Product name is required."); return; }
        // The GST slab is the only required dropdown, and the other three may be left empty.
        if (GSTSlabCombo.SelectedItem is not GSTSlab gstSlab) { MessageBox.Show("Select a GST slab."); return; }

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        Product prod;
        if (_editingId.HasValue)
        {
            // Find loads the product again in this scope's context. The grid's copy is not reused.
            prod = db.Products.Find(_editingId.Value)!;
            prod.UpdatedAt = DateTime.Now;
            prod.UpdatedBy = App.CurrentUser;
        }
        else
        {
            prod = new Product { CreatedBy = App.CurrentUser };
            db.Products.Add(prod);
        }

        prod.Name = NameBox.Text.Trim();
        prod.ItemCode = CodeBox.Text.Trim();
        prod.Barcode = BarcodeBox.Text.Trim();
        prod.GSTSlabId = gstSlab.Id;
        prod.HSNCodeId = (HSNCombo.SelectedItem as HSNCode)?.Id;
        prod.UnitId = (UnitCombo.SelectedItem as UnitOfMeasurement)?.Id;
        prod.CategoryId = (CategoryCombo.SelectedItem as Category)?.Id;

        // An entry that fails to parse leaves the out value at 0, so that field is saved as 0.
        decimal.TryParse(PurchasePriceBox.Text, out var pp); prod.PurchasePrice = pp;
        decimal.TryParse(SellingPriceBox.Text, out var sp); prod.SellingPrice = sp;
        decimal.TryParse(OpeningStockBox.Text, out var os); prod.OpeningStock = os;
        // Editing OpeningStock later leaves CurrentStock unchanged.
        if (!_editingId.HasValue) prod.CurrentStock = os; // only set on creation
        decimal.TryParse(LowStockBox.Text, out var ls); prod.LowStockThreshold = ls;
        decimal.TryParse(DiscountBox.Text, out var disc); prod.DefaultDiscount = disc;

        db.SaveChanges();
        HideForm();
        LoadData(SearchBox.Text);
    }

    private void OnDelete(object sender, RoutedEventArgs e)
    {
        // Delete works only on a product that was opened through OnEdit.
        if (!_editingId.HasValue) return;
        if (MessageBox.Show("Delete this product?", "Confirm", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var prod = db.Products.Find(_editingId.Value);
        // Soft delete: the row stays but is flagged deleted and inactive, so LoadData's IsActive
        // filter hides it. If the row is not found, nothing is saved, but the form still closes
        // and the grid reloads.
        if (prod != null) { prod.IsDeleted = true; prod.IsActive = false; db.SaveChanges(); }
        HideForm(); LoadData(SearchBox.Text);
    }

    private void OnCloseForm(object sender, RoutedEventArgs e) => HideForm();

    private void ShowForm()
    {
        FormPanel.Visibility = Visibility.Visible;
        // The form column is 420 wide while shown and 0 when hidden, so the grid takes the full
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
        NameBox.Text = CodeBox.Text = BarcodeBox.Text = "";
        PurchasePriceBox.Text = SellingPriceBox.Text = OpeningStockBox.Text = LowStockBox.Text = DiscountBox.Text = "0";
        GSTSlabCombo.SelectedIndex = -1; HSNCombo.SelectedIndex = -1; UnitCombo.SelectedIndex = -1; CategoryCombo.SelectedIndex = -1;
        // Recomputes the summary so the blank form shows zero margin and zero price.
        UpdateSummary();
    }

    private void OnPriceChanged(object sender, TextChangedEventArgs e) => UpdateSummary();
    private void OnGSTSlabChanged(object sender, SelectionChangedEventArgs e) => UpdateSummary();

    /// <summary>Reads the current Purchase Price, Selling Price, and GST Slab from the
    /// edit form and updates the live summary row (Margin, Price with GST).</summary>
    private void UpdateSummary()
    {
        // The null checks allow for TextChanged firing before the other controls exist, and a
        // failed parse counts as 0.
        decimal.TryParse(PurchasePriceBox?.Text, out var purchase);
        decimal.TryParse(SellingPriceBox?.Text, out var selling);

        decimal gstRate = 0;
        if (GSTSlabCombo?.SelectedItem is GSTSlab slab) gstRate = slab.Rate;

        var marginAmount = selling - purchase;
        // Example: purchase 80 and selling 100 give a margin of 20 and 25%. A purchase price of 0
        // shows 0% instead of dividing by zero.
        var marginPercent = purchase > 0 ? (marginAmount / purchase) * 100m : 0m;
        // Example: selling 100 at an 18% slab gives 118.00. With no slab selected, the rate is 0.
        var priceWithGst = selling * (1 + gstRate / 100m);

        if (MarginText != null)
        {
            MarginText.Text = $"₹{marginAmount:N2}  ({marginPercent:N1}%)";
            // Green for a zero or positive margin, red for a loss.
            MarginText.Foreground = new System.Windows.Media.SolidColorBrush(
                marginAmount >= 0
                    ? System.Windows.Media.Color.FromRgb(7, 156, 58)    // green
                    : System.Windows.Media.Color.FromRgb(220, 38, 38)); // red
        }
        if (PriceWithGSTText != null)
            PriceWithGSTText.Text = $"₹{priceWithGst:N2}";
    }
}
