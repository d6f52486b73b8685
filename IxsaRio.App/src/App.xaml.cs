/*
 * Starts the WPF application by setting rendering defaults, hooking global error handlers,
 * building the dependency-injection container around a SQLite-backed DbContext, preparing and
 * seeding the database, and then gating the login window behind a licence check. The static
 * members of App hold the service provider and the current user, year and company, and views read
 * them. Services must be built before any view creates a scope. Each licence outcome either falls
 * through to LoginWindow or ends the process with exit code 1.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.App.License;
using IxsaRio.App.Views.Shell;
using IxsaRio.Core.Models;
using IxsaRio.Data;

namespace IxsaRio.App;

public partial class App : Application
{
    /// <summary>
    /// Assigned once in OnStartup, and views call App.Services.CreateScope, so reading it before
    /// startup finishes gives null.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;
    /// <summary>
    /// Views stamp this value into audit fields such as CreatedBy and UpdatedBy.
    /// </summary>
    public static string CurrentUser { get; set; } = "Admin";
    /// <summary>
    /// Replaced during startup by the Name of the active FinancialYear when one exists.
    /// </summary>
    public static string CurrentFinancialYear { get; set; } = "2025-26";
    public static int? CurrentCompanyId { get; set; }

    /// <summary>
    /// Because this handler is async void, code after each await resumes on the UI thread, and any
    /// exception escaping after an await reaches DispatcherUnhandledException.
    /// </summary>
    private async void OnStartup(object sender, StartupEventArgs e)
    {
        RenderOptions.ProcessRenderMode = RenderMode.Default;
        // With Inherits set on FrameworkElement, these become the defaults for every element.
        // OverrideMetadata throws if it is called twice for the same type, so this block must run
        // only once.
        TextOptions.TextFormattingModeProperty.OverrideMetadata(typeof(FrameworkElement),
            new FrameworkPropertyMetadata(TextFormattingMode.Display, FrameworkPropertyMetadataOptions.Inherits));
        RenderOptions.BitmapScalingModeProperty.OverrideMetadata(typeof(FrameworkElement),
            new FrameworkPropertyMetadata(BitmapScalingMode.HighQuality, FrameworkPropertyMetadataOptions.Inherits));

        AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
            ShowFatalError("Unhandled Error", ex.ExceptionObject?.ToString() ?? "Unknown error");
        // Setting Handled keeps the app alive after a UI-thread exception, and only the message is
        // shown. The AppDomain handler above cannot stop the process from ending, so it shows the
        // full exception text.
        DispatcherUnhandledException += (s, ex) =>
        {
            ex.Handled = true;
            ShowFatalError("Application Error", ex.Exception?.Message ?? "Unknown error");
        };

        try
        {
            var services = new ServiceCollection();
            ConfigureServices(services);
            Services = services.BuildServiceProvider();

            // The scope, and the context inside it, is disposed when the try block exits, before
            // the licence check begins.
            using var scope = Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
            // EnsureCreated builds the schema only for a new database and leaves an existing one
            // untouched. EnsureColumnsExist then runs in both cases.
            db.Database.EnsureCreated();
            DbInitializer.EnsureColumnsExist(db);
            // The first account is seeded only when the Users table is empty, and its password is
            // stored as a BCrypt hash.
            if (!db.Users.Any())
            {
                db.Users.Add(new User
                {
                    Username = "admin",
                    PasswordHash = BCrypt.Net.BCrypt.HashPassword("admin"),
                    DisplayName = "Administrator",
                    Role = "Admin",
                    IsActive = true
                });
                db.SaveChanges();
            }
            // The sidebar shows the active year; without one the default name stays.
            var activeYear = db.FinancialYears.FirstOrDefault(f => f.IsActive);
            if (activeYear != null) CurrentFinancialYear = activeYear.Name;
        }
        catch (Exception ex)
        {
            // Prefers the first inner exception's message, because the outer one is often a
            // generic wrapper.
            var detail = ex.InnerException?.Message ?? ex.Message;
            MessageBox.Show("Database initialization failed:\n\n" + detail, "IxsaRio – Startup Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            // Returning here skips the licence check and never opens LoginWindow.
            Shutdown(1);
            return;
        }

        // The licence dialogs open before any other window, so closing one must not end the app by
        // itself; every path that ends it here calls Shutdown, and the default returns once
        // LoginWindow is shown.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        var status = await LicenseManager.CheckAsync();
        switch (status)
        {
            case LicenseManager.LicenseStatus.NeedsActivation:
            {
                var activation = new ActivationWindow();
                activation.ShowDialog();
                // Closing the activation dialog without success has already called Shutdown in its
                // Closing handler, so this only returns without opening LoginWindow.
                if (!activation.ActivationSucceeded) return;
                // Activation is confirmed by a fresh check, so a dialog that reports success
                // without leaving a valid licence still ends the app.
                if (await LicenseManager.CheckAsync() != LicenseManager.LicenseStatus.Valid)
                {
                    MessageBox.Show("License verification failed after activation.\nPlease restart the application.",
                        "IxsaRio – License Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown(1);
                    return;
                }
                break;
            }
            case LicenseManager.LicenseStatus.Expired:
            {
                // Passes the cached expiry date, or null when nothing is cached. The second
                // argument is false here and true in the Revoked case.
                var expired = new LicenseExpiredWindow(LicenseManager.GetCachedData()?.ExpiresAt, false);
                expired.ShowDialog();
                // Unlike the activation path, this path calls Shutdown itself when renewal fails.
                if (!expired.RenewalSucceeded)
                {
                    Shutdown(1);
                    return;
                }
                if (await LicenseManager.CheckAsync() != LicenseManager.LicenseStatus.Valid)
                {
                    MessageBox.Show("License verification failed after renewal.\nPlease restart the application.",
                        "IxsaRio – License Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown(1);
                    return;
                }
                break;
            }
            case LicenseManager.LicenseStatus.Revoked:
                new LicenseExpiredWindow(null, true).ShowDialog();
                Shutdown(1);
                return;
            case LicenseManager.LicenseStatus.OfflineTimeout:
                MessageBox.Show("IxsaRio has not been able to verify your license online for more than 7 days.\n\nPlease connect to the internet and restart the application to continue.",
                    "IxsaRio – Online Verification Required", MessageBoxButton.OK, MessageBoxImage.Warning);
                Shutdown(1);
                return;
            // Valid, and any status not listed above, continue to the login window.
            case LicenseManager.LicenseStatus.Valid:
            default:
                break;
        }

        // The shutdown mode is switched only after LoginWindow exists, so from then on, closing
        // the last open window ends the app.
        new LoginWindow().Show();
        ShutdownMode = ShutdownMode.OnLastWindowClose;
    }

    private static void ShowFatalError(string title, string message)
    {
        MessageBox.Show(message, "IxsaRio — " + title, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        var connectionString = DbInitializer.GetConnectionString();
        // AddDbContext registers the context as scoped, so each CreateScope call receives its own
        // fresh context.
        services.AddDbContext<IxsaRioDbContext>(options => options.UseSqlite(connectionString));
    }
}
