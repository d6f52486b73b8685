/*
 * Checks a username and password against active users in the database. The hash is verified with
 * BCrypt, the last login time is recorded and the username is stored in `App.CurrentUser`. After
 * that the main window opens and this one closes. A failure leaves the window open with an error
 * shown.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.Data;

namespace IxsaRio.App.Views.Shell;

public partial class LoginWindow : Window
{
    public LoginWindow()
    {
        InitializeComponent();
        // Enter in the password box submits the login, and Enter in the username box moves focus
        // to the password box.
        PasswordBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) OnLogin(s, e); };
        UsernameBox.KeyDown += (s, e) => { if (e.Key == Key.Enter) PasswordBox.Focus(); };
        MouseLeftButtonDown += (s, e) => DragMove();
    }

    private void OnLogin(object sender, RoutedEventArgs e)
    {
        var username = UsernameBox.Text.Trim();
        var password = PasswordBox.Password;

        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            ShowError("Please enter username and password."); return;
        }

        try
        {
            // Each attempt gets its own scope, so the context is disposed when the `try` block
            // ends.
            using var scope = App.Services.CreateScope();
            var ctx  = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
            // Inactive users are treated like unknown ones, and both get the same message as a
            // wrong password.
            var user = ctx.Users.FirstOrDefault(u => u.Username == username && u.IsActive);

            if (user == null)
            {
                ShowError("Invalid username or password."); return;
            }

            var verified = BCrypt.Net.BCrypt.Verify(password, user.PasswordHash);

            if (!verified)
            {
                ShowError("Invalid username or password."); return;
            }

            // Update last login
            user.LastLoginAt = DateTime.Now;
            // If saving fails, the catch shows the error, `App.CurrentUser` stays unset and the
            // main window is not opened.
            ctx.SaveChanges();
            App.CurrentUser = user.Username;
        }
        catch (Exception ex)
        {
            // The inner exception's message is preferred, because it usually holds the
            // database-level cause.
            ShowError("Login error: " + (ex.InnerException?.Message ?? ex.Message));
            return;
        }

        OpenMainWindow();
    }

    private void OpenMainWindow()
    {
        new MainWindow().Show();
        Close();
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void OnClose(object sender, RoutedEventArgs e) =>
        Application.Current.Shutdown();
}
