/*
 * Backs the settings screen. It edits financial years and print settings stored in the database,
 * copies the SQLite file out for backup or over the live file for restore, and shows license
 * details from LicenseManager's cache. Each handler opens and disposes its own IxsaRioDbContext,
 * so no database state is shared between handlers. Combo selections are matched and stored through
 * each ComboBoxItem's Tag string. After adding a year, LoadData reruns to refresh the screen.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using IxsaRio.App.License;
using IxsaRio.Core.Models;
using IxsaRio.Data;

namespace IxsaRio.App.Views.Settings
{
    public partial class SettingsView : System.Windows.Controls.UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
            DbPathText.Text = DbInitializer.GetDbPath();
            LoadData();
            LoadLicenseDetails();
        }

        private void LoadData()
        {
            using var db = new IxsaRioDbContext();

            FYCombo.ItemsSource = db.FinancialYears
                .OrderByDescending(f => f.StartDate)
                .ToList();

            // This query uses the same context as the list above, and tracked entities resolve to
            // the same instance, so the combo finds this object in its ItemsSource. If no year is
            // active, nothing is selected.
            FYCombo.SelectedItem = db.FinancialYears.FirstOrDefault(f => f.IsActive);

            // A setting missing from the table gives null here, and the fallbacks below are used.
            var currentTemplate = db.AppSettings.FirstOrDefault(s => s.Key == "DefaultInvoiceTemplate");
            var printDup        = db.AppSettings.FirstOrDefault(s => s.Key == "PrintDuplicateCopy");
            var copies          = db.AppSettings.FirstOrDefault(s => s.Key == "CopiesPerPage");

            var tplValue = currentTemplate?.Value ?? "ClassicTaxInvoice";
            // Every entry in Items is cast to ComboBoxItem, so the combos must hold ComboBoxItem
            // elements. If no Tag matches, the current selection is left as it is.
            foreach (System.Windows.Controls.ComboBoxItem item in DefaultTemplateCombo.Items)
            {
                if ((item.Tag as string) == tplValue) { item.IsSelected = true; break; }
            }

            // Only the exact string "true" ticks the box. A missing setting or any other value
            // leaves it unticked.
            PrintDuplicateCheck.IsChecked = printDup?.Value == "true";

            var copiesValue = copies?.Value ?? "2";
            foreach (System.Windows.Controls.ComboBoxItem item in CopiesPerPageCombo.Items)
            {
                if ((item.Tag as string) == copiesValue) { item.IsSelected = true; break; }
            }
        }

        private void OnSavePrintSettings(object sender, System.Windows.RoutedEventArgs e)
        {
            var selected  = DefaultTemplateCombo.SelectedItem as System.Windows.Controls.ComboBoxItem;
            var tplValue  = selected?.Tag as string ?? "ClassicTaxInvoice";
            var dupValue  = PrintDuplicateCheck.IsChecked == true ? "true" : "false";
            var copiesValue = (CopiesPerPageCombo.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? "2";

            using var db = new IxsaRioDbContext();

            // Changes are only staged on the context here, then written together by the single
            // SaveChanges call below. If duplicate keys exist, only the first match is updated.
            void Upsert(string key, string value)
            {
                var s = db.AppSettings.FirstOrDefault(x => x.Key == key);
                if (s == null) db.AppSettings.Add(new AppSetting { Key = key, Value = value });
                else s.Value = value;
            }

            Upsert("DefaultInvoiceTemplate", tplValue);
            Upsert("PrintDuplicateCopy",     dupValue);
            Upsert("CopiesPerPage",          copiesValue);

            db.SaveChanges();
            System.Windows.MessageBox.Show("Print settings saved.", "Saved",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        private void OnSetCurrentFY(object sender, System.Windows.RoutedEventArgs e)
        {
            if (FYCombo.SelectedItem is not FinancialYear fy) return;

            using var db = new IxsaRioDbContext();

            // Every year is loaded into the context and marked inactive. Find then returns the
            // already-tracked instance, and one SaveChanges writes both the clearing and the new
            // active flag.
            foreach (var f in db.FinancialYears)
                f.IsActive = false;

            var target = db.FinancialYears.Find(fy.Id);
            if (target != null)
                target.IsActive = true;

            db.SaveChanges();
            // If the chosen year no longer exists in the database, all years are left inactive and
            // the app-wide value falls back to the literal name.
            App.CurrentFinancialYear = target?.Name ?? "2025-26";

            System.Windows.MessageBox.Show($"Current FY set to {target?.Name}", "Success",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        private void OnAddFY(object sender, System.Windows.RoutedEventArgs e)
        {
            using var db = new IxsaRioDbContext();

            var latest = db.FinancialYears
                .OrderByDescending(f => f.EndDate).FirstOrDefault();

            // The new year starts where the latest one ends. Example: latest EndDate 31 Mar 2026
            // gives startYear 2026, Name "2026-27", 1 Apr 2026 to 31 Mar 2027. With no years
            // stored, the current calendar year is used. The % 100 with D2 makes 2099 into
            // "2099-00".
            int startYear = latest?.EndDate.Year ?? DateTime.Today.Year;
            var newFY = new FinancialYear
            {
                Name      = $"{startYear}-{(startYear + 1) % 100:D2}",
                StartDate = new DateTime(startYear, 4, 1),
                EndDate   = new DateTime(startYear + 1, 3, 31),
                IsActive  = false
            };

            db.FinancialYears.Add(newFY);
            db.SaveChanges();
            // Reloads the whole screen, which also re-applies the print-setting selections from
            // the database.
            LoadData();
        }

        private void OnBackup(object sender, System.Windows.RoutedEventArgs e)
        {
            var dbPath = DbInitializer.GetDbPath();
            if (!File.Exists(dbPath))
            {
                System.Windows.MessageBox.Show("Database file not found.", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            // The timestamped default name keeps successive backups from colliding unless the user
            // picks an existing file.
            var dlg = new SaveFileDialog
            {
                Filter   = "IxsaRio Backup (*.db)|*.db",
                FileName = $"IxsaRio_Backup_{DateTime.Now:yyyyMMdd_HHmmss}.db",
                Title    = "Save Database Backup"
            };

            if (dlg.ShowDialog() != true) return;

            try
            {
                // Closing the pooled connections checkpoints the WAL into the file, so the copy holds
                // every saved change. The copy overwrites any file already chosen in the dialog.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                File.Copy(dbPath, dlg.FileName, overwrite: true);
                System.Windows.MessageBox.Show($"Backup saved to:\n{dlg.FileName}", "Backup Complete",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Backup failed:\n{ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void OnRestore(object sender, System.Windows.RoutedEventArgs e)
        {
            // The user confirms before choosing a file, so cancelling at either step leaves the
            // database untouched.
            var confirm = System.Windows.MessageBox.Show(
                "WARNING: This will replace the current database with the selected backup.\n\n" +
                "All unsaved data will be lost.\n\nAre you absolutely sure?",
                "Confirm Restore",
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Warning);

            if (confirm != System.Windows.MessageBoxResult.Yes) return;

            var dlg = new OpenFileDialog
            {
                Filter = "IxsaRio Backup (*.db)|*.db|All files (*.*)|*.*",
                Title  = "Select Backup File to Restore"
            };

            if (dlg.ShowDialog() != true) return;

            try
            {
                var dbPath = DbInitializer.GetDbPath();
                // Closing the pooled connections removes the WAL file, so it is not replayed over the
                // restored file. Overwrites the live database file in place. Data already loaded in
                // memory stays as it was until the app is restarted, as the message says.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                File.Copy(dlg.FileName, dbPath, overwrite: true);
                System.Windows.MessageBox.Show(
                    "Database restored successfully.\n\nPlease restart IxsaRio to reload all data.",
                    "Restore Complete",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Restore failed:\n{ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void OnOpenDataFolder(object sender, System.Windows.RoutedEventArgs e)
        {
            // CreateDirectory does nothing if the folder exists and creates it otherwise, so
            // Explorer always receives a real path.
            var folder = Path.GetDirectoryName(DbInitializer.GetDbPath())!;
            Directory.CreateDirectory(folder);
            Process.Start("explorer.exe", folder);
        }

        // ── License details ───────────────────────────────────────────────────

        private void LoadLicenseDetails()
        {
            // Reads only the locally cached license data, with no online check. Null means the app
            // has not been activated.
            var data = LicenseManager.GetCachedData();

            if (data is null)
            {
                LicKeyText.Text       = "Not activated";
                LicNameText.Text      = "—";
                LicEmailText.Text     = "—";
                LicExpiryText.Text    = "—";
                LicLastCheckText.Text = "—";
                LicMachineText.Text   = "—";
                SetStatusBadge("Not Activated", "#64748B");
                return;
            }

            // Masked key: show first segment only
            var rawKey = data.LicenseKey;
            // Keys of 8 characters or fewer are shown unmasked. Longer keys keep their first 8
            // characters and get a fixed masked tail.
            LicKeyText.Text = rawKey.Length > 8
                ? rawKey.Substring(0, 8) + "-****-****-****"
                : rawKey;

            LicNameText.Text  = string.IsNullOrWhiteSpace(data.CustomerName)  ? "—" : data.CustomerName;
            LicEmailText.Text = string.IsNullOrWhiteSpace(data.CustomerEmail) ? "—" : data.CustomerEmail;

            // Parsing uses the current culture. Only the date part is compared, so a license
            // expiring today gives daysLeft 0 and shows "(0d left)".
            if (DateTime.TryParse(data.ExpiresAt, out var expDate))
            {
                var daysLeft = (expDate.Date - DateTime.Today).Days;
                LicExpiryText.Text = expDate.ToString("dd MMM yyyy");
                // Negative means expired (red). 0 to 30 days shows the count in amber, for example
                // 12 gives "(12d left)". More than 30 is green.
                if (daysLeft < 0)
                {
                    LicExpiryText.Text += " (Expired)";
                    LicExpiryText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0xDC, 0x26, 0x26));
                }
                else if (daysLeft <= 30)
                {
                    LicExpiryText.Text += $" ({daysLeft}d left)";
                    LicExpiryText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0xD9, 0x77, 0x06));
                }
                else
                {
                    LicExpiryText.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0x16, 0xA3, 0x4A));
                }
            }
            else
            {
                // A value that cannot be parsed is shown as it is, and the foreground keeps
                // whatever brush it had before.
                LicExpiryText.Text = string.IsNullOrWhiteSpace(data.ExpiresAt) ? "—" : data.ExpiresAt;
            }

            // default(DateTime) marks that no online check has happened yet. ToLocalTime treats an
            // Unspecified-kind value as UTC.
            LicLastCheckText.Text = data.LastOnlineCheck == default
                ? "Never"
                : data.LastOnlineCheck.ToLocalTime().ToString("dd MMM yyyy, hh:mm tt");

            var mid = data.MachineId;
            LicMachineText.Text = mid.Length > 16 ? mid.Substring(0, 16) + "…" : mid;

            // Status is compared in lower case. Null or any value other than active or revoked
            // shows the Expired badge.
            switch (data.Status?.ToLower())
            {
                case "active":  SetStatusBadge("● Active",  "#16A34A"); break;
                case "revoked": SetStatusBadge("● Revoked", "#DC2626"); break;
                default:        SetStatusBadge("● Expired", "#DC2626"); break;
            }
        }

        private void SetStatusBadge(string text, string hex)
        {
            LicStatusBadge.Text = text;
            // ConvertFromString needs a valid color string such as the "#RRGGBB" values passed by
            // LoadLicenseDetails.
            var color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);
            LicStatusBadge.Foreground = new System.Windows.Media.SolidColorBrush(color);
        }

        /// <summary>
        /// The button is disabled while the check runs so it cannot be triggered twice. Any
        /// exception from CheckAsync is swallowed, and the finally block still runs.
        /// </summary>
        private async void OnRefreshLicense(object sender, System.Windows.RoutedEventArgs e)
        {
            LicRefreshBtn.IsEnabled = false;
            LicRefreshBtn.Content   = "Checking…";
            try
            {
                await LicenseManager.CheckAsync();
            }
            catch { /* silent */ }
            finally
            {
                LicRefreshBtn.IsEnabled = true;
                // The button content is rebuilt here because the "Checking…" text replaced the
                // original icon-and-label content.
                LicRefreshBtn.Content   = new System.Windows.Controls.StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    Children =
                    {
                        new System.Windows.Controls.TextBlock
                        {
                            Text = "\uE72C",
                            FontFamily = new System.Windows.Media.FontFamily("Segoe MDL2 Assets"),
                            FontSize = 12,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            Margin = new System.Windows.Thickness(0, 0, 7, 0)
                        },
                        new System.Windows.Controls.TextBlock
                        {
                            Text = "Refresh License",
                            VerticalAlignment = System.Windows.VerticalAlignment.Center
                        }
                    }
                };
                // Re-reads the cache, so whatever the check stored, or the unchanged data after a
                // failure, is shown.
                LoadLicenseDetails();
            }
        }
    }
}
