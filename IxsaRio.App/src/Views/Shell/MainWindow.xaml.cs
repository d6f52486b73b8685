/*
 * Acts as the main shell, filling the header with the current user, a one-letter initial, the
 * financial year and today's date. Navigation radio buttons map by control name to a page title.
 * That title then selects a newly created view, which is placed in `ContentArea`. The dashboard is
 * the starting page and the fallback for any unknown name or title.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxsaRio.App.Views.Shell;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        UserNameText.Text    = App.CurrentUser;
        // A null or empty user gives "A"; for a user "admin" the initial is also "A".
        UserInitial.Text     = (App.CurrentUser?.Length > 0 ? App.CurrentUser.Substring(0,1) : "A").ToUpper();
        FYText.Text          = "FY " + App.CurrentFinancialYear;
        DateText.Text        = DateTime.Now.ToString("dddd, dd MMMM yyyy");
        // Default view
        NavDashboard.IsChecked = true;
    }

    private void OnNavChanged(object sender, RoutedEventArgs e)
    {
        // Events from anything other than a `RadioButton` are ignored, and any name not listed
        // falls back to the dashboard.
        if (sender is not RadioButton rb) return;
        var page = rb.Name switch
        {
            "NavDashboard"  => "Dashboard",
            "NavCompany"    => "Company Profile",
            "NavCustomers"  => "Customers",
            "NavVendors"    => "Vendors",
            "NavProducts"   => "Products & Inventory",
            "NavCategories" => "Categories",
            "NavGST"        => "GST Slabs & HSN",
            "NavSales"      => "Sales & Invoices",
            "NavPurchase"   => "Purchase",
            "NavPayments"   => "Payments",
            "NavReports"    => "Reports",
            "NavSettings"   => "Settings",
            _               => "Dashboard"
        };
        NavigateTo(page);
    }

    private void NavigateTo(string page)
    {
        // This returns early if the title text or the content area is not yet connected, which can
        // happen when a check event fires while the XAML is still loading.
        if (PageTitleText == null || ContentArea == null) return;
        PageTitleText.Text = page;
        // The page title doubles as the key here, so its text must match the one in `OnNavChanged`
        // exactly. A new view is created on every navigation, so nothing from the previous visit
        // to a page is kept.
        ContentArea.Content = page switch
        {
            "Dashboard"           => new IxsaRio.App.Views.Dashboard.DashboardView(),
            "Company Profile"     => new IxsaRio.App.Views.Company.CompanyProfileView(),
            "Customers"           => new IxsaRio.App.Views.Customers.CustomerListView(),
            "Vendors"             => new IxsaRio.App.Views.Vendors.VendorListView(),
            "Products & Inventory"=> new IxsaRio.App.Views.Products.ProductListView(),
            "Categories"          => new IxsaRio.App.Views.Categories.CategoryListView(),
            "GST Slabs & HSN"     => new IxsaRio.App.Views.GST.GSTManagerView(),
            "Sales & Invoices"    => new IxsaRio.App.Views.Sales.SalesListView(),
            "Purchase"            => new IxsaRio.App.Views.Purchase.PurchaseListView(),
            "Payments"            => new IxsaRio.App.Views.Payments.PaymentListView(),
            "Reports"             => new IxsaRio.App.Views.Reports.ReportsView(),
            "Settings"            => new IxsaRio.App.Views.Settings.SettingsView(),
            _                     => new IxsaRio.App.Views.Dashboard.DashboardView()
        };
    }
}
