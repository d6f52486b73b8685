/*
 * Loads the company profile from the first row of the Companies table into the form when the
 * control loads. It writes the form back on save, creating that row if none exists yet. Logo and
 * signature are held as raw bytes in two fields. They come either from the stored record or from
 * an image file the user picks, and the previews are decoded from those same bytes. Each load and
 * save opens its own service scope, so the database context lives only for that call. A header
 * area shows the company name, the GSTIN, and either the logo or the name's first letter.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.Core.Models;
using IxsaRio.Data;

namespace IxsaRio.App.Views.Company;

public partial class CompanyProfileView : UserControl
{
    /// <summary>
    /// Image bytes that OnSave writes to the record, taken from the stored record on load or from
    /// the file picker; while neither has supplied one they stay null and null is saved.
    /// </summary>
    private byte[]? _logoBytes;
    private byte[]? _signBytes;

    public CompanyProfileView() { InitializeComponent(); Loaded += OnLoaded; }

    private void OnLoaded(object sender, RoutedEventArgs e) => LoadCompany();

    private void LoadCompany()
    {
        // A new scope per call gives a context that is disposed when the method ends, so nothing
        // stays tracked between this load and a later save.
        using var scope = App.Services.CreateScope();
        var db  = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // Only the first company row is read; with no row the form keeps its XAML defaults and the
        // header text is not set here.
        var co  = db.Companies.FirstOrDefault();
        if (co == null) return;

        CompanyNameBox.Text  = co.CompanyName;
        GSTINBox.Text        = co.GSTIN;
        PhoneBox.Text        = co.Phone;
        EmailBox.Text        = co.Email;
        PANBox.Text          = co.PAN;
        WebsiteBox.Text      = co.Website;
        PrefixBox.Text       = co.InvoicePrefix;
        Address1Box.Text     = co.AddressLine1;
        Address2Box.Text     = co.AddressLine2;
        CityBox.Text         = co.City;
        StateBox.Text        = co.State;
        PinCodeBox.Text      = co.PinCode;
        StateCodeBox.Text    = co.StateCode;
        BankNameBox.Text     = co.BankName;
        AccountBox.Text      = co.AccountNumber;
        IFSCBox.Text         = co.IFSC;
        BranchBox.Text       = co.BranchName;
        TermsBox.Text        = co.TermsAndConditions;

        if (co.Logo != null)
        {
            _logoBytes = co.Logo;
            LogoImage.Source = LoadImage(co.Logo);
            // The header reuses the same frozen bitmap instead of decoding again; opacity 1 and
            // collapsing the initial swap the letter placeholder for the logo.
            HeroLogoImage.Source = LogoImage.Source;
            HeroLogoImage.Opacity = 1;
            HeroLogoInitial.Visibility = Visibility.Collapsed;
        }
        if (co.SignatureImage != null)
        {
            _signBytes = co.SignatureImage;
            SignImage.Source = LoadImage(co.SignatureImage);
        }

        HeroCompanyName.Text = !string.IsNullOrWhiteSpace(co.CompanyName) ? co.CompanyName : "Your Company";
        HeroGSTIN.Text = !string.IsNullOrWhiteSpace(co.GSTIN) ? "GSTIN: " + co.GSTIN : "GSTIN: Not set";
        // Header initial is the first character upper-cased, so "acme" shows "A"; a blank name
        // shows "Y", matching "Your Company".
        HeroLogoInitial.Text = !string.IsNullOrWhiteSpace(co.CompanyName) ? co.CompanyName.Substring(0, 1).ToUpper() : "Y";
    }

    private void OnSave(object sender, RoutedEventArgs e)
    {
        // Only the name is required; every other field is saved trimmed, even when empty.
        if (string.IsNullOrWhiteSpace(CompanyNameBox.Text))
        {
            MessageBox.Show("Company Name is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();

        var co = db.Companies.FirstOrDefault();
        bool isNew = co == null;
        // isNew is taken before the null is replaced, so CreatedBy and Add apply only to a newly
        // created row, while an existing tracked row is simply updated by SaveChanges.
        co ??= new Core.Models.Company();
        co.CompanyName    = CompanyNameBox.Text.Trim();
        co.GSTIN          = GSTINBox.Text.Trim();
        co.Phone          = PhoneBox.Text.Trim();
        co.Email          = EmailBox.Text.Trim();
        co.PAN            = PANBox.Text.Trim();
        co.Website        = WebsiteBox.Text.Trim();
        co.InvoicePrefix  = PrefixBox.Text.Trim();
        co.AddressLine1   = Address1Box.Text.Trim();
        co.AddressLine2   = Address2Box.Text.Trim();
        co.City           = CityBox.Text.Trim();
        co.State          = StateBox.Text.Trim();
        co.PinCode        = PinCodeBox.Text.Trim();
        co.StateCode      = StateCodeBox.Text.Trim();
        co.BankName       = BankNameBox.Text.Trim();
        co.AccountNumber  = AccountBox.Text.Trim();
        co.IFSC           = IFSCBox.Text.Trim();
        co.BranchName     = BranchBox.Text.Trim();
        co.TermsAndConditions = TermsBox.Text.Trim();
        co.Logo           = _logoBytes;
        co.SignatureImage = _signBytes;
        co.UpdatedAt      = DateTime.Now;
        co.UpdatedBy      = App.CurrentUser;

        if (isNew)
        {
            co.CreatedBy = App.CurrentUser;
            db.Companies.Add(co);
        }

        db.SaveChanges();

        // Id is read after SaveChanges and published as the current company id.
        App.CurrentCompanyId = co.Id;
        HeroCompanyName.Text = co.CompanyName;
        HeroGSTIN.Text = !string.IsNullOrWhiteSpace(co.GSTIN) ? "GSTIN: " + co.GSTIN : "GSTIN: Not set";
        // Validation above guarantees a non-blank name, so the trimmed name has at least one
        // character for Substring.
        HeroLogoInitial.Text = co.CompanyName.Substring(0, 1).ToUpper();
        SavedMsg.Visibility = Visibility.Visible;
        // The task is discarded; after 3000 ms the continuation hides the saved message.
        _ = HideSavedMessage();
    }

    private async System.Threading.Tasks.Task HideSavedMessage()
    {
        await System.Threading.Tasks.Task.Delay(3000);
        SavedMsg.Visibility = Visibility.Collapsed;
    }

    private void OnUploadLogo(object sender, RoutedEventArgs e)
    {
        // PickImage returns null when the dialog is cancelled, which leaves the current image and
        // bytes unchanged.
        var bytes = PickImage();
        if (bytes != null)
        {
            _logoBytes = bytes;
            LogoImage.Source = LoadImage(bytes);
            HeroLogoImage.Source = LogoImage.Source;
            HeroLogoImage.Opacity = 1; HeroLogoInitial.Visibility = Visibility.Collapsed;
        }
    }

    private void OnUploadSignature(object sender, RoutedEventArgs e)
    {
        var bytes = PickImage();
        if (bytes != null) { _signBytes = bytes; SignImage.Source = LoadImage(bytes); }
    }

    private static byte[]? PickImage()
    {
        var dlg = new OpenFileDialog { Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp", Title = "Select Image" };
        // The whole chosen file is read into memory; the filter only limits the dialog to png,
        // jpg, jpeg and bmp files.
        return dlg.ShowDialog() == true ? File.ReadAllBytes(dlg.FileName) : null;
    }

    private static BitmapImage LoadImage(byte[] data)
    {
        var img = new BitmapImage();
        using var ms = new MemoryStream(data);
        // OnLoad decodes the stream during EndInit, so the MemoryStream can be disposed when the
        // method returns; Freeze makes the bitmap unchangeable.
        img.BeginInit(); img.StreamSource = ms; img.CacheOption = BitmapCacheOption.OnLoad; img.EndInit(); img.Freeze();
        return img;
    }
}
