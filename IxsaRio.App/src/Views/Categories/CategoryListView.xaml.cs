/*
 * Code-behind for a category list with a side form: it shows non-deleted categories in a grid,
 * filters them by the search box, and adds, edits or soft-deletes one category at a time. Each
 * database action creates its own DI scope and context, so grid rows are not tracked by the
 * context that saves, and edits reload the row by id before changing it. `_editingId` ties the
 * open form to a row. After a save or delete the form closes and the grid reloads with the current
 * search text.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.Core.Models;

namespace IxsaRio.App.Views.Categories;

public partial class CategoryListView : UserControl
{
    /// <summary>
    /// Id of the category open in the form, or null when adding; OnSave reads null as an insert,
    /// and OnDelete does nothing while it is null.
    /// </summary>
    private int? _editingId;

    public CategoryListView()
    {
        InitializeComponent();
        Loaded += (s, e) => LoadData();
    }

    private void LoadData(string? search = null)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRio.Data.IxsaRioDbContext>();

        // Only the non-deleted filter and the includes run in the database; after AsEnumerable the
        // search and sort run in memory.
        var query = db.Categories
            .Where(c => !c.IsDeleted)
            .Include(c => c.ParentCategory)
            .Include(c => c.Products)
            .AsEnumerable();

        if (!string.IsNullOrWhiteSpace(search))
        {
            // Both sides are lowered so matching ignores case, e.g. "bev" matches a name
            // "Beverages" or a description containing "BEV".
            var s = search.ToLower();
            query = query.Where(c =>
                c.Name.ToLower().Contains(s) ||
                (c.Description != null && c.Description.ToLower().Contains(s)));
        }

        CategoryGrid.ItemsSource = query.OrderBy(c => c.Name).ToList();
    }

    private void LoadParentCombo(int? excludeId = null)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRio.Data.IxsaRioDbContext>();

        // Passing the edited category's id leaves it and every category below it out of the list,
        // so a category cannot be chosen as its own parent or under its own children.
        var categories = db.Categories
            .Where(c => !c.IsDeleted && (excludeId == null || c.Id != excludeId))
            .OrderBy(c => c.Name)
            .ToList();
        var below = new HashSet<int?> { excludeId };
        // Each pass removes categories whose parent id is already in the set and adds their ids,
        // until a pass removes none; excluding 5 with child 8 and grandchild 12 drops both 8 and
        // 12. With no excludeId the loop is skipped.
        while (excludeId != null && categories.RemoveAll(c => below.Contains(c.ParentCategoryId) && below.Add(c.Id)) > 0) { }

        // Id 0 stands for "no parent"; OnSave turns it back into a null ParentCategoryId.
        var none = new Category { Id = 0, Name = "(None)" };
        categories.Insert(0, none);

        ParentCombo.ItemsSource = categories;
        ParentCombo.SelectedIndex = 0;
    }

    private void OnSearch(object sender, TextChangedEventArgs e)
    {
        LoadData(SearchBox.Text);
    }

    private void OpenForm(bool isNew)
    {
        FormPanel.Visibility = Visibility.Visible;
        // Opening the form widens its column; CloseForm sets the column back to zero width.
        FormColumn.Width     = new GridLength(340);
        DeleteBtn.Visibility = isNew ? Visibility.Collapsed : Visibility.Visible;
    }

    private void CloseForm()
    {
        FormPanel.Visibility = Visibility.Collapsed;
        FormColumn.Width     = new GridLength(0);
        ClearForm();
    }

    private void ClearForm()
    {
        _editingId         = null;
        NameBox.Text       = string.Empty;
        DescriptionBox.Text = string.Empty;
        FormTitle.Text     = "New Category";
    }

    private void OnAdd(object sender, RoutedEventArgs e)
    {
        ClearForm();
        LoadParentCombo();
        FormTitle.Text = "New Category";
        OpenForm(isNew: true);
        NameBox.Focus();
    }

    private void OnEdit(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Acts only when a Category row is selected.
        if (CategoryGrid.SelectedItem is not Category cat) return;
        _editingId          = cat.Id;
        FormTitle.Text      = "Edit Category";
        NameBox.Text        = cat.Name;
        DescriptionBox.Text = cat.Description ?? string.Empty;
        // The combo is rebuilt before the parent is chosen, because rebuilding resets the
        // selection to "(None)". The parent is matched by id, since the list holds new instances
        // from another context; if it is not found, "(None)" stays selected.
        LoadParentCombo(cat.Id);
        if (cat.ParentCategoryId != null)
        {
            var parent = (ParentCombo.ItemsSource as List<Category>)
                ?.FirstOrDefault(c => c.Id == cat.ParentCategoryId.Value);
            if (parent != null) ParentCombo.SelectedItem = parent;
        }
        OpenForm(isNew: false);
    }

    private void OnCloseForm(object sender, RoutedEventArgs e) => CloseForm();

    private void OnSave(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(NameBox.Text))
        {
            MessageBox.Show("Category Name is required.", "Validation",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            NameBox.Focus();
            return;
        }

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRio.Data.IxsaRioDbContext>();

        int? parentId = null;
        if (ParentCombo.SelectedItem is Category selParent && selParent.Id != 0)
            parentId = selParent.Id;

        if (_editingId == null)
        {
            db.Categories.Add(new Category
            {
                Name               = NameBox.Text.Trim(),
                Description        = string.IsNullOrWhiteSpace(DescriptionBox.Text)
                                     ? null : DescriptionBox.Text.Trim(),
                ParentCategoryId   = parentId,
            });
        }
        else
        {
            // If the row no longer exists, nothing is saved and the form stays open.
            var cat = db.Categories.Find(_editingId.Value);
            if (cat == null) return;
            cat.Name               = NameBox.Text.Trim();
            cat.Description        = string.IsNullOrWhiteSpace(DescriptionBox.Text)
                                     ? null : DescriptionBox.Text.Trim();
            cat.ParentCategoryId   = parentId;
        }

        db.SaveChanges();
        CloseForm();
        // Reloading with the current search text keeps the grid filtered as before.
        LoadData(SearchBox.Text);
    }

    private void OnDelete(object sender, RoutedEventArgs e)
    {
        if (_editingId == null) return;
        if (MessageBox.Show("Delete this category?", "Confirm",
            MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

        using var scope = App.Services.CreateScope();
        var db  = scope.ServiceProvider.GetRequiredService<IxsaRio.Data.IxsaRioDbContext>();
        var cat = db.Categories.Find(_editingId.Value);
        if (cat == null) return;
        // The row is only flagged, so it drops out of the grid and the parent list, which both
        // skip IsDeleted.
        cat.IsDeleted = true;
        cat.UpdatedAt = DateTime.Now;
        db.SaveChanges();
        CloseForm();
        LoadData(SearchBox.Text);
    }
}
