/*
 * Shows the expired-license or revoked-license screen. In revoked mode, the renewal controls are
 * hidden and only exit remains. Otherwise the user can enter a renewed key, which is activated
 * with the customer name and email cached by `LicenseManager` and an empty phone number. On
 * success, the activation is saved, `RenewalSucceeded` is set and the window closes with
 * `DialogResult` true. Exit ends the app with code 1.
 */
using System.Windows;
using System.Windows.Input;
using IxsaRio.App.License;

namespace IxsaRio.App.Views.Shell;

public partial class LicenseExpiredWindow : Window
{
    public bool RenewalSucceeded { get; private set; }

    public LicenseExpiredWindow(string? expiryDate, bool revoked = false)
    {
        InitializeComponent();

        // In revoked mode, `expiryDate` is ignored and the constructor returns before the expiry
        // text is set from it.
        if (revoked)
        {
            ExpiryDateText.Text = "Revoked by publisher";
            ExpirySubtitle.Text = "This license has been revoked. Please contact Torrino Infotech.";
            ExitButton.Content = "Close Application";
            RenewSection.Visibility = Visibility.Collapsed;
            ActivateButton.Visibility = Visibility.Collapsed;
            return;
        }

        // A null, empty or whitespace-only date is shown as "Unknown".
        ExpiryDateText.Text = string.IsNullOrWhiteSpace(expiryDate) ? "Unknown" : expiryDate;
    }

    private void OnExit(object sender, RoutedEventArgs e) =>
        Application.Current.Shutdown(1);

    private async void OnActivate(object sender, RoutedEventArgs e)
    {
        var licenseKey = RenewKeyBox.Text.Trim();
        if (string.IsNullOrEmpty(licenseKey))
        {
            ShowMessage("Please enter your renewed license key.", isError: true);
            RenewKeyBox.Focus(); return;
        }

        // With no cached data, the name becomes "Customer" and the email empty. Neither value is
        // checked here, unlike in the activation window.
        var cached = LicenseManager.GetCachedData();
        var name = cached?.CustomerName ?? "Customer";
        var email = cached?.CustomerEmail ?? "";

        SetBusy(true);
        HideMessage();

        ActivationResult result;
        try   { result = await LicenseClient.ActivateAsync(licenseKey, name, email, ""); }
        catch (Exception ex) { SetBusy(false); ShowMessage($"Unexpected error: {ex.Message}", isError: true); return; }

        SetBusy(false);

        if (result.Success)
        {
            LicenseManager.SaveActivation(result, licenseKey, name, email);
            RenewalSucceeded = true;
            ShowMessage($"License activated! Valid until {result.ExpiresAt}.", isError: false);
            // This pause keeps the success message on screen for 1.6 seconds before the dialog
            // closes.
            await Task.Delay(1600);
            DialogResult = true;
            Close();
        }
        else
        {
            ShowMessage(result.Message.Length > 0 ? result.Message
                        : "Activation failed. Please check your license key.", isError: true);
        }
    }

    /// <summary>
    /// Exit is disabled too, so the app cannot be shut down through that button while a request is
    /// pending.
    /// </summary>
    private void SetBusy(bool busy)
    {
        ActivateButton.IsEnabled = !busy;
        ExitButton.IsEnabled     = !busy;
        RenewKeyBox.IsEnabled    = !busy;
        ActivateButton.Content   = busy ? "Activating…" : "Activate License";
    }

    private void ShowMessage(string text, bool isError)
    {
        RenewMessage.Text       = text;
        RenewMessage.Foreground = isError
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38))
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 163, 74));
        RenewMessage.Visibility = Visibility.Visible;
    }

    private void HideMessage() => RenewMessage.Visibility = Visibility.Collapsed;

    private void OnDragMove(object sender, MouseButtonEventArgs e)
    {
        // Only a pressed left button starts a drag, because `DragMove` works only while the left
        // button is down.
        if (e.LeftButton == MouseButtonState.Pressed) DragMove();
    }
}
