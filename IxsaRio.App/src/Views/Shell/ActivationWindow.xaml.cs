/*
 * Runs the license activation dialog, in which the user enters a license key, name, email and an
 * optional phone number and sends them to `LicenseClient.ActivateAsync`. A hardware ID is computed
 * off the UI thread when the window opens and shown in shortened form. On success, the activation
 * is stored through `LicenseManager.SaveActivation`, `ActivationSucceeded` is set and the dialog
 * closes with `DialogResult` true. Closing the window any other way shuts down the whole
 * application.
 */
using System.Windows;
using System.Windows.Input;
using IxsaRio.App.License;

namespace IxsaRio.App.Views.Shell;

public partial class ActivationWindow : Window
{
    public bool ActivationSucceeded { get; private set; }

    public ActivationWindow()
    {
        InitializeComponent();
        // `HardwareId.Generate` runs on the thread pool so the window can appear without waiting
        // for it. The result is passed back through `Dispatcher.Invoke` because the text block may
        // only be changed on the UI thread.
        Task.Run(() => HardwareId.Generate())
            .ContinueWith(t => Dispatcher.Invoke(() =>
            {
                var id = t.Result;
                // A 40-character ID is shown as its first 16 characters, a space, the next 16
                // characters and "...". An ID of 32 characters or fewer is shown unchanged.
                HardwareIdText.Text = id.Length > 32
                    ? id[..16] + " " + id[16..32] + "..."
                    : id;
            }));
    }

    private void OnDragMove(object sender, MouseButtonEventArgs e) => DragMove();

    /// <summary>
    /// This fires on every close, including the title bar and Alt+F4. For a successful activation
    /// to close the window without ending the app, `ActivationSucceeded` must be set before `Close`
    /// is called.
    /// </summary>
    private void OnWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        if (!ActivationSucceeded)
            Application.Current.Shutdown();
    }

    /// <summary>
    /// The checks run in order (key, then name, then email), and only the first failure is
    /// reported, with focus moved to that field. The phone number is never checked and may be
    /// empty.
    /// </summary>
    private async void OnActivate(object sender, RoutedEventArgs e)
    {
        var licenseKey = LicenseKeyBox.Text.Trim();
        var name = NameBox.Text.Trim();
        var email = EmailBox.Text.Trim();
        var phone = PhoneBox.Text.Trim();

        if (string.IsNullOrEmpty(licenseKey))
        {
            ShowMessage("Please enter your license key.", isError: true);
            LicenseKeyBox.Focus(); return;
        }
        if (string.IsNullOrEmpty(name))
        {
            ShowMessage("Please enter your full name.", isError: true);
            NameBox.Focus(); return;
        }
        if (string.IsNullOrEmpty(email) || !IsValidEmail(email))
        {
            ShowMessage("Please enter a valid email address.", isError: true);
            EmailBox.Focus(); return;
        }

        // Disabling the inputs and the button while awaiting the server stops a second click from
        // starting a parallel activation.
        SetBusy(true);
        HideMessage();

        ActivationResult result;
        try
        {
            result = await LicenseClient.ActivateAsync(licenseKey, name, email, phone);
        }
        catch (Exception ex)
        {
            // The form is re-enabled before the error is shown so the user can correct the input
            // and try again.
            SetBusy(false);
            ShowMessage($"Unexpected error: {ex.Message}", isError: true);
            return;
        }

        SetBusy(false);

        if (result.Success)
        {
            LicenseManager.SaveActivation(result, licenseKey, name, email);
            // This must stay before `Close` at the end of the branch, or `OnWindowClosing` would
            // shut the application down after a successful activation.
            ActivationSucceeded = true;
            ShowMessage($"Activation successful! License valid until {result.ExpiresAt}.", isError: false);

            // Brief pause so user reads the success message
            await Task.Delay(1800);
            DialogResult = true;
            Close();
        }
        else
        {
            // A message from the server is shown when it is non-empty; otherwise a generic failure
            // text is used.
            var msg = result.Message.Length > 0
                ? result.Message
                : "Activation failed. Please check your license key.";
            ShowMessage(msg, isError: true);
        }
    }

    private void OnExit(object sender, RoutedEventArgs e)
    {
        ActivationSucceeded = false;
        Application.Current.Shutdown();
    }

    // ── UI Helpers ────────────────────────────────────────────────────────

    private void SetBusy(bool busy)
    {
        ActivateButton.IsEnabled = !busy;
        ActivateButton.Content = busy ? "Activating…" : "Activate License";
        LicenseKeyBox.IsEnabled = !busy;
        NameBox.IsEnabled = !busy;
        EmailBox.IsEnabled = !busy;
        PhoneBox.IsEnabled = !busy;
    }

    private void ShowMessage(string text, bool isError)
    {
        MessageText.Text = text;
        MessageIcon.Text = isError ? "\xE711" : "\xE73E"; // X or check
        MessageIcon.Foreground = isError
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38))
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(22, 163, 74));
        MessageText.Foreground = isError
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(127, 29, 29))
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 83, 45));
        MessageBorder.Background = isError
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(254, 226, 226))
            : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 252, 231));
        MessageBorder.Visibility = Visibility.Visible;
    }

    private void HideMessage() => MessageBorder.Visibility = Visibility.Collapsed;

    private static bool IsValidEmail(string email) =>
        System.Text.RegularExpressions.Regex.IsMatch(
            email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
}
