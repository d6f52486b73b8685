/*
 * Fills a WPF dashboard once it is loaded: a service scope supplies the database context, and
 * queries against it give today's sales and purchases, unpaid balances, the newest invoices,
 * low-stock products and month-to-date totals, all written into named XAML elements. A greeting
 * from the first company record or the cached license, and a license-expiry banner, run in their
 * own guarded blocks before the figures. The monthly totals go to DrawPieChart, which builds a
 * donut from CreatePieSlice paths positioned with PtOnCircle. Quick-action handlers move the host
 * MainWindow to another section by checking one of its navigation controls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxsaRio.App.License;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.App.Views.Shell;
using IxsaRio.Core.Models;

namespace IxsaRio.App.Views.Dashboard
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
            // Loading on Loaded rather than in the constructor means the named elements exist, and
            // the queries run again whenever the control is loaded into the tree again.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadDashboardData();
        }

        private void LoadDashboardData()
        {
            // Any exception below stops the rest of the load, the remaining cards keep their XAML
            // defaults and a message tells the user. The greeting and banner have their own try
            // blocks so a failure there cannot block the figures.
            try
            {
                // The scope, and with it the context, is disposed when the outer try block ends,
                // so the context lives for this one load only.
                using var scope = App.Services.CreateScope();
                var db = scope.ServiceProvider.GetRequiredService<IxsaRio.Data.IxsaRioDbContext>();
                // DateTime.Today is local midnight; with tomorrow it gives the half-open range
                // [today, tomorrow), which catches any time of day today and nothing from
                // tomorrow.
                var today = DateTime.Today;
                var tomorrow = today.AddDays(1);

                // ── Customer Name Greeting ──
                try
                {
                    // No ordering is applied, so whichever company row the database returns first
                    // is used; if its name is blank the license customer name is tried, and if
                    // both are blank WelcomeText keeps its XAML text.
                    var company = db.Companies.FirstOrDefault();
                    string? displayName = company?.CompanyName;
                    if (string.IsNullOrWhiteSpace(displayName))
                        displayName = LicenseManager.GetCachedData()?.CustomerName;
                    if (!string.IsNullOrWhiteSpace(displayName))
                        WelcomeText.Text = $"Good Day, {displayName}!";
                }
                catch { }

                // ── License Expiry Countdown Banner ──
                try
                {
                    var licData = LicenseManager.GetCachedData();
                    // ExpiresAt is a string parsed with the current culture; a missing license or
                    // unparseable value leaves the banner untouched.
                    if (licData != null && DateTime.TryParse(licData.ExpiresAt, out var expiryDate))
                    {
                        // Only the date parts are compared, so an expiry three days after today at
                        // any hour gives 3. Past expiry gives a negative number and skips the
                        // banner.
                        var daysLeft = (expiryDate.Date - today).Days;
                        if (daysLeft >= 0 && daysLeft <= 7)
                        {
                            LicenseExpiryBanner.Visibility = Visibility.Visible;
                            // 0 shows "Expires TODAY", 1 shows "1 day left", 5 shows "5 days
                            // left".
                            DaysBadgeText.Text = daysLeft == 0 ? "Expires TODAY" : $"{daysLeft} day{(daysLeft == 1 ? "" : "s")} left";

                            // Three bands: 0 days red, 1 to 3 days orange, 4 to 7 days amber.
                            if (daysLeft == 0)
                            {
                                // TODAY — red theme
                                LicenseExpiryTitle.Text = "License Expires TODAY!";
                                LicenseExpiryText.Text = $"Your IxsaRio license expires today ({expiryDate:dd MMM yyyy}). Renew now to avoid losing access.";
                                // Argument order is icon start, icon end, background start,
                                // background end, title colour, body text colour.
                                ApplyBannerColors("#DC2626", "#991B1B", "#FEF2F2", "#FFF5F5", "#7F1D1D", "#991B1B");
                            }
                            else if (daysLeft <= 3)
                            {
                                // ORANGE theme
                                LicenseExpiryTitle.Text = $"License Expires in {daysLeft} Day{(daysLeft == 1 ? "" : "s")}!";
                                LicenseExpiryText.Text = $"Your license is expiring on {expiryDate:dd MMM yyyy}. Please renew soon to avoid service interruption.";
                                ApplyBannerColors("#EA580C", "#C2410C", "#FFF7ED", "#FFFBEB", "#7C2D12", "#9A3412");
                            }
                            else
                            {
                                // AMBER theme
                                LicenseExpiryTitle.Text = $"License Expiring in {daysLeft} Days";
                                LicenseExpiryText.Text = $"Your IxsaRio license will expire on {expiryDate:dd MMM yyyy}. Renew early to ensure uninterrupted access.";
                                ApplyBannerColors("#F59E0B", "#D97706", "#FFF7ED", "#FFFBEB", "#92400E", "#B45309");
                            }
                        }
                    }
                }
                catch { }

                // ── Today's Sales ──
                var todaySales = db.SalesInvoices
                    .Where(s => s.InvoiceDate >= today && s.InvoiceDate < tomorrow && s.InvoiceType == "TaxInvoice")
                    .ToList();
                // The sum runs in memory over the fetched list, so a day with no tax invoices
                // shows ₹0.00; N2 uses the current culture's separators.
                TodaySalesText.Text = $"₹{todaySales.Sum(s => s.GrandTotal):N2}";
                TodaySalesCount.Text = $"{todaySales.Count} invoices";

                // ── Today's Purchases ──
                var todayPurchases = db.PurchaseInvoices
                    .Where(p => p.InvoiceDate >= today && p.InvoiceDate < tomorrow && p.InvoiceType == "Purchase")
                    .ToList();
                // Only rows typed "Purchase" count here, the same type filter used for payables.
                TodayPurchaseText.Text = $"₹{todayPurchases.Sum(p => p.GrandTotal):N2}";
                TodayPurchaseCount.Text = $"{todayPurchases.Count} bills";

                // ── Outstanding Receivables ──
                var receivables = db.SalesInvoices
                    .Where(s => s.BalanceDue > 0 && s.InvoiceType == "TaxInvoice")
                    .ToList();
                ReceivablesText.Text = $"₹{receivables.Sum(s => s.BalanceDue):N2}";
                // Customers are counted once each, so three unpaid invoices from one customer show
                // a count of 1.
                ReceivablesCount.Text = $"{receivables.Select(s => s.CustomerId).Distinct().Count()} customers";

                // ── Outstanding Payables ──
                var payables = db.PurchaseInvoices
                    .Where(p => p.BalanceDue > 0 && p.InvoiceType == "Purchase")
                    .ToList();
                PayablesText.Text = $"₹{payables.Sum(p => p.BalanceDue):N2}";
                // Vendors are likewise counted once each, however many unpaid bills they have.
                PayablesCount.Text = $"{payables.Select(p => p.VendorId).Distinct().Count()} vendors";

                // ── Recent Invoices ──
                var recentInvoices = db.SalesInvoices
                    .Include(s => s.Customer)
                    .OrderByDescending(s => s.InvoiceDate)
                    .Take(10)
                    .ToList();

                // The ten newest sales rows of any invoice type, with Customer eagerly loaded onto
                // each row object; an empty result swaps the grid for the no-invoices text.
                if (recentInvoices.Any())
                {
                    RecentInvoicesGrid.ItemsSource = recentInvoices;
                    RecentInvoicesGrid.Visibility = Visibility.Visible;
                    NoInvoicesText.Visibility = Visibility.Collapsed;
                }
                else
                {
                    RecentInvoicesGrid.Visibility = Visibility.Collapsed;
                    NoInvoicesText.Visibility = Visibility.Visible;
                }

                // ── Low Stock Alerts ──
                var lowStockItems = db.Products
                    .Where(p => p.IsActive && p.CurrentStock <= p.LowStockThreshold && p.LowStockThreshold > 0)
                    .ToList();

                // Stock equal to the threshold counts as low, and products with a threshold of 0
                // or less are never listed, so a zero threshold turns the alert off for that
                // product.
                LowStockCountText.Text = lowStockItems.Count.ToString();
                if (lowStockItems.Any())
                {
                    LowStockGrid.ItemsSource = lowStockItems;
                    LowStockGrid.Visibility = Visibility.Visible;
                    NoAlertsText.Visibility = Visibility.Collapsed;
                    LowStockBadge.Visibility = Visibility.Visible;
                }
                else
                {
                    LowStockGrid.Visibility = Visibility.Collapsed;
                    NoAlertsText.Visibility = Visibility.Visible;
                    LowStockBadge.Visibility = Visibility.Collapsed;
                }

                // ── Monthly Sales vs Purchase Pie Chart ──
                var firstOfMonth = new DateTime(today.Year, today.Month, 1);
                // Sales: excludes Estimates and Credit Notes
                var monthlySales = db.SalesInvoices
                    .Where(s => s.InvoiceDate >= firstOfMonth && s.InvoiceType != "Estimate" && s.InvoiceType != "CreditNote")
                    .AsEnumerable()
                    .Sum(s => s.GrandTotal);
                // Purchases: all purchase rows of this month
                var monthlyPurchase = db.PurchaseInvoices
                    .Where(p => p.InvoiceDate >= firstOfMonth)
                    .AsEnumerable()
                    .Sum(p => p.GrandTotal);

                // N0 rounds the month figures to whole rupees for the legend.
                PieSalesText.Text = $"₹{monthlySales:N0}";
                PiePurchaseText.Text = $"₹{monthlyPurchase:N0}";
                PieMonthText.Text = today.ToString("MMM yyyy");
                DrawPieChart(monthlySales, monthlyPurchase);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not load the dashboard figures:\n" + ex.Message, "Dashboard", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void DrawPieChart(decimal sales, decimal purchase)
        {
            // Clearing first stops repeated loads from stacking old shapes under the new ones.
            PieCanvas.Children.Clear();
            double total = (double)(sales + purchase);

            // Zero or negative totals give a plain disc instead of slices, since the angle
            // division would be meaningless.
            if (total <= 0)
            {
                // No data — draw a light ring placeholder
                var placeholder = new System.Windows.Shapes.Ellipse
                {
                    Width = 116, Height = 116,
                    Fill = new SolidColorBrush(Color.FromRgb(224, 231, 255)) // indigo-100
                };
                // A 116-wide disc at offset 7 covers the same area as the radius-58 circle centred
                // at 65, because 65 - 58 = 7.
                Canvas.SetLeft(placeholder, 7);
                Canvas.SetTop(placeholder, 7);
                PieCanvas.Children.Add(placeholder);
            }
            else
            {
                // Example: sales 300 and purchase 100 give total 400, salesAngle 270 and
                // purchaseAngle 90; purchase sweeps from the top (-90°) to the right (0°), and
                // sales continues from there back to the top.
                double salesAngle = (double)sales / total * 360.0;
                double purchaseAngle = 360.0 - salesAngle;

                // Draw purchase slice first (bottom layer) then sales slice on top
                PieCanvas.Children.Add(CreatePieSlice(65, 65, 58, -90, purchaseAngle, Color.FromRgb(34, 197, 94)));   // green
                PieCanvas.Children.Add(CreatePieSlice(65, 65, 58, -90 + purchaseAngle, salesAngle, Color.FromRgb(79, 142, 247))); // blue
            }

            // Donut hole
            var hole = new System.Windows.Shapes.Ellipse
            {
                Width = 68, Height = 68,
                Fill = Brushes.White
            };
            // A 68-wide hole at offset 31 is centred at 65 (31 + 34) and leaves a 24-pixel ring.
            Canvas.SetLeft(hole, 31);
            Canvas.SetTop(hole, 31);
            PieCanvas.Children.Add(hole);
        }

        private static System.Windows.Shapes.Path CreatePieSlice(double cx, double cy, double r, double startAngle, double sweepAngle, Color fill)
        {
            // A full 360° sweep would make the arc's end point equal its start, and WPF draws no
            // arc between identical points, so it is clamped just short; this happens whenever one
            // of the two totals is zero.
            if (sweepAngle >= 360) sweepAngle = 359.99;
            var startPt = PtOnCircle(cx, cy, r, startAngle);
            var endPt = PtOnCircle(cx, cy, r, startAngle + sweepAngle);

            var figure = new PathFigure
            {
                StartPoint = new Point(cx, cy),
                IsClosed = true
            };
            // The unstroked line only moves from the centre to the rim; with IsClosed the figure
            // returns to the centre, making a wedge.
            figure.Segments.Add(new LineSegment(startPt, false));
            // isLargeArc is needed above 180° so WPF takes the long way round; Clockwise matches
            // the increasing angles from PtOnCircle.
            figure.Segments.Add(new ArcSegment(
                endPt,
                new Size(r, r),
                0,
                sweepAngle > 180,
                SweepDirection.Clockwise,
                true));

            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return new System.Windows.Shapes.Path { Data = geometry, Fill = new SolidColorBrush(fill) };
        }

        private static Point PtOnCircle(double cx, double cy, double r, double deg)
        {
            // Degrees to radians. 0° points right and, because screen y grows downward, 90° points
            // down, so rising angles move clockwise on screen.
            double rad = deg * Math.PI / 180.0;
            return new Point(cx + r * Math.Cos(rad), cy + r * Math.Sin(rad));
        }

        // ─── Quick Action Event Handlers ──────────────────────

        private void OnNewInvoice(object sender, RoutedEventArgs e)
        {
            // If the view is hosted in any other window, or in none, the click does nothing.
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                // This view opens no page itself; it only sets IsChecked on the main window's
                // sales navigation control.
                mainWindow.NavSales.IsChecked = true;
            }
        }

        private void OnNewPurchase(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                // Same pattern as OnNewInvoice, for the purchase section.
                mainWindow.NavPurchase.IsChecked = true;
            }
        }

        private void OnAddCustomer(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.NavCustomers.IsChecked = true;
            }
        }

        private void OnAddProduct(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.NavProducts.IsChecked = true;
            }
        }

        // Applies a full colour profile to the banner's gradient stops and text elements.
        private void ApplyBannerColors(string icon0, string icon1, string bg0, string bg1, string titleColor, string textColor)
        {
            // The icon pair is reused for the badge and the border gradients, so all three share
            // the banner's accent colours.
            IconBg0.Color    = Hex(icon0);
            IconBg1.Color    = Hex(icon1);
            BannerBg0.Color  = Hex(bg0);
            BannerBg1.Color  = Hex(bg1);
            BadgeBg0.Color   = Hex(icon0);
            BadgeBg1.Color   = Hex(icon1);
            BannerBdr0.Color = Hex(icon0);
            BannerBdr1.Color = Hex(icon1);

            LicenseExpiryTitle.Foreground = new SolidColorBrush(Hex(titleColor));
            LicenseExpiryText.Foreground  = new SolidColorBrush(Hex(textColor));
            // Badge text is set to white in every theme.
            DaysBadgeText.Foreground      = Brushes.White;
        }

        internal static Color Hex(string hex)
        {
            // A missing '#' is also accepted. The next three hex pairs become red, green and blue
            // with full opacity, e.g. "#FF8000" gives 255, 128, 0. Fewer than six digits throws,
            // and digits after the sixth are ignored.
            hex = hex.TrimStart('#');
            return Color.FromRgb(
                Convert.ToByte(hex[..2], 16),
                Convert.ToByte(hex[2..4], 16),
                Convert.ToByte(hex[4..6], 16));
        }
    }
}
