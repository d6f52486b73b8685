/*
 * Manages GST slabs and HSN/SAC codes in a two-tab WPF editor. Each load, save, delete or seed
 * opens its own DI scope and database context, reads or writes, and then disposes it. The loaded
 * lists are therefore detached snapshots that are rebuilt after every change. Each tab's form is
 * in edit mode when its id field holds a value and in add mode when it is null. Saves and deletes
 * reset the form first, then reload the grid. Slab changes reload both tabs, because HSN rows
 * display slab data.
 */
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.Core.Models;
using IxsaRio.Data;

namespace IxsaRio.App.Views.GST;

public partial class GSTManagerView : UserControl
{
    /// <summary>
    /// Id of the slab being edited. Null means the form is adding a new slab, and the delete button
    /// stays hidden.
    /// </summary>
    private int? _editGSTId;
    /// <summary>
    /// Id of the HSN code being edited. Null means add mode, and the duplicate check then compares
    /// against id 0.
    /// </summary>
    private int? _editHSNId;
    /// <summary>
    /// Every HSN code, with its slab, from the last load. The search box filters this list in
    /// memory without querying again.
    /// </summary>
    private List<HSNCode> _allHSNCodes = new();

    public GSTManagerView()
    {
        InitializeComponent();
        // Both lists reload on every Loaded event, so the view shows fresh data each time it is
        // shown again.
        Loaded += (s, e) =>
        {
            LoadGSTSlabs();
            LoadHSNCodes();
        };
    }

    // ─── Tab Switching ─────────────────────

    private void OnTabChanged(object sender, System.Windows.RoutedEventArgs e)
    {
        // Checked events can fire while the XAML is still being built, before these named elements
        // are assigned, so the method exits until all four exist.
        if (GSTPanel == null || HSNPanel == null || GSTCountBadge == null || HSNCountBorder == null) return;

        if (TabGST?.IsChecked == true)
        {
            GSTPanel.Visibility = System.Windows.Visibility.Visible;
            HSNPanel.Visibility = System.Windows.Visibility.Collapsed;
            GSTCountBadge.Visibility = System.Windows.Visibility.Visible;
            HSNCountBorder.Visibility = System.Windows.Visibility.Collapsed;
        }
        else
        {
            GSTPanel.Visibility = System.Windows.Visibility.Collapsed;
            HSNPanel.Visibility = System.Windows.Visibility.Visible;
            GSTCountBadge.Visibility = System.Windows.Visibility.Collapsed;
            HSNCountBorder.Visibility = System.Windows.Visibility.Visible;
        }
    }

    // ─── GST Slabs ─────────────────────────

    private void LoadGSTSlabs()
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        // All rows are read first, then sorted by rate in memory.
        var slabs = db.GSTSlabs.AsEnumerable().OrderBy(g => g.Rate).ToList();
        GSTGrid.ItemsSource = slabs;
        // Pluralises the badge: 1 gives "1 slab", 0 or 3 give "0 slabs" or "3 slabs".
        GSTCountBadge.Text = $"{slabs.Count} slab{(slabs.Count != 1 ? "s" : "")}";
    }

    private void OnNewGST(object sender, System.Windows.RoutedEventArgs e)
    {
        _editGSTId = null;
        GSTFormTitle.Text = "Add GST Slab";
        SlabNameBox.Text = "";
        SlabRateBox.Text = "";
        CessRateBox.Text = "0";
        IsDefaultCheck.IsChecked = false;
        IsActiveCheck.IsChecked = true;
        BreakdownPanel.Visibility = System.Windows.Visibility.Collapsed;
        DeleteGSTBtn.Visibility = System.Windows.Visibility.Collapsed;
        SlabNameBox.Focus();
    }

    private void OnEditGST(object sender, System.Windows.RoutedEventArgs e)
    {
        if (GSTGrid.SelectedItem is not GSTSlab slab) return;
        _editGSTId = slab.Id;
        GSTFormTitle.Text = "Edit GST Slab";
        SlabNameBox.Text = slab.Name;
        // N2 formatting shows 18 as "18.00". Setting this text also raises OnRateChanged, which
        // refreshes the same preview.
        SlabRateBox.Text = slab.Rate.ToString("N2");
        CessRateBox.Text = slab.CessRate.ToString("N2");
        IsDefaultCheck.IsChecked = slab.IsDefault;
        IsActiveCheck.IsChecked = slab.IsActive;
        UpdateBreakdownPreview(slab.Rate);
        DeleteGSTBtn.Visibility = System.Windows.Visibility.Visible;
    }

    private void OnRateChanged(object sender, TextChangedEventArgs e)
    {
        // A negative or unparsable rate hides the preview instead of showing split values.
        if (decimal.TryParse(SlabRateBox.Text, out var rate) && rate >= 0)
            UpdateBreakdownPreview(rate);
        else
            BreakdownPanel.Visibility = System.Windows.Visibility.Collapsed;
    }

    private void UpdateBreakdownPreview(decimal rate)
    {
        BreakdownPanel.Visibility = System.Windows.Visibility.Visible;
        // CGST and SGST each get half the rate, and IGST gets the whole rate. For example, 18
        // shows 9.00%, 9.00% and 18.00%, and 5 shows 2.50% twice.
        CGSTPreview.Text = $"{rate / 2:N2}%";
        SGSTPreview.Text = $"{rate / 2:N2}%";
        IGSTPreview.Text = $"{rate:N2}%";
    }

    private void OnSaveGST(object sender, System.Windows.RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(SlabNameBox.Text))
        {
            System.Windows.MessageBox.Show("Slab name is required.", "Validation", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }
        // Zero is accepted, so an exempt slab can be saved.
        if (!decimal.TryParse(SlabRateBox.Text, out var rate) || rate < 0)
        {
            System.Windows.MessageBox.Show("Enter a valid GST rate (0 or above).", "Validation", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        GSTSlab slab;
        // Edit mode loads the tracked row by id. Add mode adds an empty entity that is filled
        // below and inserted by the same SaveChanges.
        if (_editGSTId.HasValue)
            slab = db.GSTSlabs.Find(_editGSTId.Value)!;
        else
        {
            slab = new GSTSlab();
            db.GSTSlabs.Add(slab);
        }

        slab.Name = SlabNameBox.Text.Trim();
        slab.Rate = rate;
        // The parse result is ignored. A blank or invalid cess box leaves cess at 0, which
        // TryParse assigns on failure.
        decimal.TryParse(CessRateBox.Text, out var cess);
        slab.CessRate = cess;
        slab.IsDefault = IsDefaultCheck.IsChecked == true;
        slab.IsActive = IsActiveCheck.IsChecked == true;

        // Clear IsDefault on others if this one is being set as default
        if (slab.IsDefault)
        {
            // This queries the database for other default slabs and clears their flag in the same
            // SaveChanges. As a result, at most one default remains after a save that sets one. A
            // new slab still has Id 0 here, so it excludes no existing row.
            foreach (var other in db.GSTSlabs.Where(g => g.IsDefault && g.Id != slab.Id))
                other.IsDefault = false;
        }

        db.SaveChanges();
        // The form resets to add mode before the grid reloads, so a stale edit id cannot be
        // reused. The HSN tab reloads too, so its slab list and slab names follow the change.
        OnCancelGST(sender, e);
        LoadGSTSlabs();
        LoadHSNCodes(HSNSearchBox.Text);
    }

    private void OnDeleteGST(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_editGSTId == null) return;
        if (System.Windows.MessageBox.Show("Delete this GST slab? Products using it will be unlinked.",
            "Confirm Delete", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes) return;

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var slab = db.GSTSlabs.Find(_editGSTId.Value);
        // If the row is already gone, nothing is deleted, but the form still resets and both tabs
        // reload.
        if (slab != null) { db.GSTSlabs.Remove(slab); db.SaveChanges(); }

        OnCancelGST(sender, e);
        LoadGSTSlabs();
        LoadHSNCodes(HSNSearchBox.Text);
    }

    private void OnCancelGST(object sender, System.Windows.RoutedEventArgs e)
    {
        _editGSTId = null;
        GSTFormTitle.Text = "Add GST Slab";
        SlabNameBox.Text = "";
        SlabRateBox.Text = "";
        CessRateBox.Text = "0";
        IsDefaultCheck.IsChecked = false;
        IsActiveCheck.IsChecked = true;
        BreakdownPanel.Visibility = System.Windows.Visibility.Collapsed;
        DeleteGSTBtn.Visibility = System.Windows.Visibility.Collapsed;
    }

    // Seed standard Indian GST slabs
    private void OnSeedStandardSlabs(object sender, System.Windows.RoutedEventArgs e)
    {
        // Tuples of name, rate and whether the slab should become the default.
        var standards = new[]
        {
            ("GST Exempt (0%)", 0m, false),
            ("GST 5%", 5m, false),
            ("GST 12%", 12m, false),
            ("GST 18%", 18m, true),
            ("GST 28%", 28m, false),
            ("GST 3% (Gold)", 3m, false),
        };

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // Existing slabs are matched by rate only. A slab at 12% under any name blocks the
        // standard 12% entry.
        var existingRates = db.GSTSlabs.Select(g => g.Rate).ToHashSet();
        // A default chosen earlier stays the only one; the 18% slab is then added as a plain slab.
        var hasDefault = db.GSTSlabs.Any(g => g.IsDefault);

        // Example: if only the 5% and 18% slabs exist, the loop adds four slabs and the message
        // reports 4.
        int added = 0;
        foreach (var (name, rate, isDefault) in standards)
        {
            if (existingRates.Contains(rate)) continue;
            db.GSTSlabs.Add(new GSTSlab { Name = name, Rate = rate, IsDefault = isDefault && !hasDefault, IsActive = true });
            added++;
        }

        // SaveChanges runs only when at least one slab was added. The grids reload in either case.
        if (added > 0) { db.SaveChanges(); System.Windows.MessageBox.Show($"{added} standard GST slab(s) added.", "Slabs Seeded", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information); }
        else System.Windows.MessageBox.Show("All standard slabs already exist.", "Nothing Added", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

        LoadGSTSlabs();
        LoadHSNCodes(HSNSearchBox.Text);
    }

    // ─── HSN Codes ─────────────────────────

    private void LoadHSNCodes(string? filter = null)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        // The slab is loaded with each code so that names and rates stay readable after the scope
        // is disposed, both for the grid and for the filter.
        _allHSNCodes = db.HSNCodes.Include(h => h.GSTSlab).OrderBy(h => h.Code).ToList();

        // The picker lists only active slabs, sorted by rate in memory.
        HSNSlabCombo.ItemsSource = db.GSTSlabs.Where(g => g.IsActive).AsEnumerable().OrderBy(g => g.Rate).ToList();

        // The current filter is applied again after the reload. The badge below counts every code,
        // not only the rows the filter shows.
        ApplyHSNFilter(filter);
        HSNCountBadge.Text = $"{_allHSNCodes.Count} code{(_allHSNCodes.Count != 1 ? "s" : "")}";
    }

    private void ApplyHSNFilter(string? filter)
    {
        // A blank or whitespace filter shows the full cached list.
        if (string.IsNullOrWhiteSpace(filter))
        {
            HSNGrid.ItemsSource = _allHSNCodes;
            return;
        }
        // Matching is a case-insensitive substring test on the code, the description or the slab
        // name. For example, "18" matches the code 1806 and also every code in the slab named "GST
        // 18%". A code with no slab matches through an empty name.
        var f = filter.ToLower();
        HSNGrid.ItemsSource = _allHSNCodes.Where(h =>
            h.Code.ToLower().Contains(f) || h.Description.ToLower().Contains(f) ||
            (h.GSTSlab?.Name ?? "").ToLower().Contains(f)).ToList();
    }

    private void OnHSNSearch(object sender, TextChangedEventArgs e)
    {
        ApplyHSNFilter(HSNSearchBox.Text);
    }

    private void OnNewHSN(object sender, System.Windows.RoutedEventArgs e)
    {
        // Resets the form to add mode. The type box returns to its first item, and the slab is
        // cleared.
        _editHSNId = null;
        HSNFormTitle.Text = "Add HSN / SAC Code";
        HSNCodeBox.Text = "";
        HSNDescBox.Text = "";
        HSNTypeCombo.SelectedIndex = 0;
        HSNSlabCombo.SelectedItem = null;
        HSNSlabPreview.Visibility = System.Windows.Visibility.Collapsed;
        DeleteHSNBtn.Visibility = System.Windows.Visibility.Collapsed;
        HSNCodeBox.Focus();
    }

    private void OnEditHSN(object sender, System.Windows.RoutedEventArgs e)
    {
        if (HSNGrid.SelectedItem is not HSNCode hsn) return;
        _editHSNId = hsn.Id;
        HSNFormTitle.Text = "Edit HSN / SAC Code";
        HSNCodeBox.Text = hsn.Code;
        HSNDescBox.Text = hsn.Description;

        // Set type combo
        foreach (ComboBoxItem item in HSNTypeCombo.Items)
        {
            if (item.Content?.ToString() == hsn.Type) { HSNTypeCombo.SelectedItem = item; break; }
        }

        // Set slab
        foreach (var slab in HSNSlabCombo.Items)
        {
            if (slab is GSTSlab s && s.Id == hsn.GSTSlabId) { HSNSlabCombo.SelectedItem = slab; break; }
        }

        DeleteHSNBtn.Visibility = System.Windows.Visibility.Visible;
    }

    private void OnHSNSlabSelected(object sender, SelectionChangedEventArgs e)
    {
        // The preview uses the slab's CGST, SGST and IGST values as they were loaded into the
        // picker.
        if (HSNSlabCombo.SelectedItem is GSTSlab slab)
        {
            HSNSlabPreview.Visibility = System.Windows.Visibility.Visible;
            HSNSlabCGST.Text = $"{slab.CGST:N2}%";
            HSNSlabSGST.Text = $"{slab.SGST:N2}%";
            HSNSlabIGST.Text = $"{slab.IGST:N2}%";
        }
        else
        {
            HSNSlabPreview.Visibility = System.Windows.Visibility.Collapsed;
        }
    }

    private void OnSaveHSN(object sender, System.Windows.RoutedEventArgs e)
    {
        // The code is trimmed before the digit, length and duplicate checks. The box's MaxLength
        // of 8 caps typed input.
        var code = HSNCodeBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(code))
        {
            System.Windows.MessageBox.Show("HSN/SAC code is required.", "Validation", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }
        // After trimming, " 1006 " becomes "1006" and passes, "123" is too short, and "12AB" fails
        // the digit test. IsAsciiDigit also rejects non-ASCII digits.
        if (code.Length < 4 || code.Length > 8 || !code.All(char.IsAsciiDigit))
        {
            System.Windows.MessageBox.Show("Code must be 4 to 8 digits.", "Validation", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }
        if (HSNSlabCombo.SelectedItem is not GSTSlab selectedSlab)
        {
            System.Windows.MessageBox.Show("Please select a GST slab.", "Validation", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        // Check for duplicate code
        if (db.HSNCodes.AsEnumerable().Any(h => h.Code == code && h.Id != (_editHSNId ?? 0)))
        {
            System.Windows.MessageBox.Show($"Code '{code}' already exists.", "Duplicate", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        HSNCode hsn;
        if (_editHSNId.HasValue)
            hsn = db.HSNCodes.Find(_editHSNId.Value)!;
        else { hsn = new HSNCode(); db.HSNCodes.Add(hsn); }

        hsn.Code = code;
        hsn.Description = HSNDescBox.Text.Trim();
        // If no type item is selected, the type is saved as "HSN".
        hsn.Type = (HSNTypeCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "HSN";
        hsn.GSTSlabId = selectedSlab.Id;

        db.SaveChanges();
        OnCancelHSN(sender, e);
        // The form resets before the reload, and the reload keeps the current search text applied.
        LoadHSNCodes(HSNSearchBox.Text);
    }

    private void OnDeleteHSN(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_editHSNId == null) return;
        if (System.Windows.MessageBox.Show("Delete this HSN/SAC code?",
            "Confirm Delete", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes) return;

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        var hsn = db.HSNCodes.Find(_editHSNId.Value);
        // If the row no longer exists, the form still resets and the list reloads.
        if (hsn != null) { db.HSNCodes.Remove(hsn); db.SaveChanges(); }

        OnCancelHSN(sender, e);
        // This reload passes no filter, so the grid lists every code even while the search box
        // still holds text.
        LoadHSNCodes();
    }

    private void OnCancelHSN(object sender, System.Windows.RoutedEventArgs e)
    {
        // Matches OnNewHSN except for the focus call. Clearing the slab selection also raises
        // OnHSNSlabSelected, which hides the preview.
        _editHSNId = null;
        HSNFormTitle.Text = "Add HSN / SAC Code";
        HSNCodeBox.Text = "";
        HSNDescBox.Text = "";
        HSNTypeCombo.SelectedIndex = 0;
        HSNSlabCombo.SelectedItem = null;
        HSNSlabPreview.Visibility = System.Windows.Visibility.Collapsed;
        DeleteHSNBtn.Visibility = System.Windows.Visibility.Collapsed;
    }
}
