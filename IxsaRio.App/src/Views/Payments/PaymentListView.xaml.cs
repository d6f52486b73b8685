/*
 * Lists customer receipts or vendor payments in a date range and records or deletes them.
 * DirectionCombo picks the side, and changing it drops back to the reloaded list. OnNewPayment
 * fills the party list, OnPartyChanged then fills the documents with a balance, and OnSave writes
 * the payment and returns through OnBack. Each handler opens its own DI scope and DbContext.
 * Saving or deleting a linked payment recomputes the document's paid amount, balance and status
 * through Settle, in the same SaveChanges as the payment row.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using IxsaRio.App.Services;
using IxsaRio.Core.Models;
using IxsaRio.Data;
namespace IxsaRio.App.Views.Payments;

/// <summary>
/// Receipts from customers (Payments In) and payments to vendors (Payments Out). A payment may
/// settle one of the party's unpaid invoices or bills, whose paid amount, balance and status
/// follow it.
/// </summary>
public partial class PaymentListView : UserControl
{
    /// <summary>
    /// Grid row for either side. Number holds the receipt number for Payments In and the voucher
    /// number for Payments Out, and Party is "-" when the payment has no customer or vendor.
    /// </summary>
    private sealed record PaymentRow(int Id, string? Number, DateTime Date, string Party, decimal Amount, string? Mode, string? Reference);
    /// <summary>
    /// A null Id is the "(None)" choice, a payment not tied to any invoice or bill.
    /// </summary>
    private sealed record DocumentChoice(int? Id, string Text);

    /// <summary>
    /// Index 0 means Payments In, and any other index is treated as Payments Out.
    /// </summary>
    private bool IsIn => DirectionCombo.SelectedIndex == 0;

    public PaymentListView()
    {
        InitializeComponent();
        Loaded += (s, e) => LoadList();
        // The default range runs from the first of the current month to today.
        FromDate.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        ToDate.SelectedDate = DateTime.Today;
    }

    private void LoadList()
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // With no start date there is effectively no lower bound.
        var from = FromDate.SelectedDate ?? DateTime.MinValue;
        // The end date is pushed one day forward so payments stamped with a time on that day count.
        var to = (ToDate.SelectedDate ?? DateTime.Today).AddDays(1);
        // Both branches project to PaymentRow, newest first, so the grid binds the same columns
        // either way.
        var list = IsIn
            ? db.PaymentsIn.Where(p => p.PaymentDate >= from && p.PaymentDate < to).OrderByDescending(p => p.PaymentDate)
                .Select(p => new PaymentRow(p.Id, p.ReceiptNumber, p.PaymentDate, p.Customer == null ? "-" : p.Customer.Name, p.Amount, p.PaymentMode, p.ReferenceNumber)).ToList()
            : db.PaymentsOut.Where(p => p.PaymentDate >= from && p.PaymentDate < to).OrderByDescending(p => p.PaymentDate)
                .Select(p => new PaymentRow(p.Id, p.VoucherNumber, p.PaymentDate, p.Vendor == null ? "-" : p.Vendor.Name, p.Amount, p.PaymentMode, p.ReferenceNumber)).ToList();
        PaymentGrid.ItemsSource = list;
        // Printing is offered only for receipts because OnPrintReceiptClick looks only in
        // PaymentsIn.
        PrintColumn.Visibility = IsIn ? Visibility.Visible : Visibility.Collapsed;
        // Sums the listed rows, so 1500 and 250.5 show as "Total: ₹1,750.50".
        TotalText.Text = $"Total: ₹{list.Sum(p => p.Amount):N2}";
    }

    private void OnDirectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectedIndex is set in XAML, so this first fires before the rest of the view exists.
        if (!IsLoaded) return;
        // Switching direction abandons any open form and reloads the list for the new side.
        OnBack(sender, e);
    }

    private void OnFilter(object sender, RoutedEventArgs e) => LoadList();

    private void OnNewPayment(object sender, RoutedEventArgs e)
    {
        ListPanel.Visibility = Visibility.Collapsed;
        FormPanel.Visibility = Visibility.Visible;
        PaymentFormTitle.Text = IsIn ? "New Receipt" : "New Payment";
        PartyLabel.Text = IsIn ? "Customer" : "Vendor";
        DocumentLabel.Text = IsIn ? "Against Invoice" : "Against Bill";
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // Only active parties are offered. The lists are typed as object so one ItemsSource fits
        // both, and later handlers tell them apart by runtime type.
        PartyCombo.ItemsSource = IsIn
            ? db.Customers.Where(c => c.IsActive).OrderBy(c => c.Name).ToList<object>()
            : db.Vendors.Where(v => v.IsActive).OrderBy(v => v.Name).ToList<object>();
        // No documents are offered until a party is picked.
        DocumentCombo.ItemsSource = null;
        PaymentDatePicker.SelectedDate = DateTime.Today;
        AmountBox.Text = ""; ReferenceBox.Text = ""; NotesBox.Text = ""; ModeCombo.SelectedIndex = 0;
    }

    /// <summary>Offers the party's invoices or bills that still have a balance.</summary>
    private void OnPartyChanged(object sender, SelectionChangedEventArgs e)
    {
        using var scope = App.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // Customers get only tax invoices with a balance, while vendors get any bill with a
        // balance, oldest first. AsEnumerable moves the text formatting into memory after the
        // query runs.
        var documents = PartyCombo.SelectedItem switch
        {
            Customer c => db.SalesInvoices.Where(i => i.CustomerId == c.Id && i.InvoiceType == "TaxInvoice" && i.BalanceDue > 0).OrderBy(i => i.InvoiceDate).AsEnumerable()
                .Select(i => new DocumentChoice(i.Id, $"{i.InvoiceNumber}  (due ₹{i.BalanceDue:N2})")),
            Vendor v => db.PurchaseInvoices.Where(i => i.VendorId == v.Id && i.BalanceDue > 0).OrderBy(i => i.InvoiceDate).AsEnumerable()
                .Select(i => new DocumentChoice(i.Id, $"{i.InvoiceNumber}  (due ₹{i.BalanceDue:N2})")),
            _ => []
        };
        // "(None)" always comes first and is preselected, so linking a document is optional.
        DocumentCombo.ItemsSource = new[] { new DocumentChoice(null, "(None)") }.Concat(documents).ToList();
        DocumentCombo.SelectedIndex = 0;
    }

    /// <summary>The balance and status of an invoice or bill after its paid amount changed.</summary>
    private static (decimal BalanceDue, string PaymentStatus) Settle(decimal grandTotal, decimal amountPaid)
    {
        // Worked cases: total 1000 with 400 paid gives 600 and "Partial", 1200 paid gives 0 and
        // "Paid", and 0 paid gives 1000 and "Unpaid". The result is clamped at zero, so
        // overpayment never shows a negative balance.
        var balance = Math.Max(0, grandTotal - amountPaid);
        return (balance, balance <= 0 ? "Paid" : amountPaid > 0 ? "Partial" : "Unpaid");
    }

    private void OnSave(object sender, RoutedEventArgs e)
    {
        if (PartyCombo.SelectedItem == null) { MessageBox.Show(IsIn ? "Select a customer." : "Select a vendor."); return; }
        // Input is checked before any database scope is opened.
        if (!decimal.TryParse(AmountBox.Text, out var amount) || amount <= 0) { MessageBox.Show("Enter an amount above zero."); return; }
        using var scope = App.Services.CreateScope(); var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // Receipt and voucher numbers come from the counters of the active financial year.
        var fy = db.FinancialYears.FirstOrDefault(f => f.IsActive);
        if (fy == null) { MessageBox.Show("No active FY."); return; }
        // The prefix comes from the first company profile, with "YB" when there is none.
        var prefix = db.Companies.FirstOrDefault()?.InvoicePrefix ?? "YB";
        var documentId = DocumentCombo.SelectedValue as int?;
        var date = PaymentDatePicker.SelectedDate ?? DateTime.Today;
        var mode = (ModeCombo.SelectedItem as ComboBoxItem)?.Content?.ToString();
        string number;
        // The runtime type of the selected party decides the direction here, not IsIn.
        if (PartyCombo.SelectedItem is Customer customer)
        {
            // For example "YB/R/2024-25/0007" for the seventh receipt of the year.
            number = $"{prefix}/R/{fy.Name}/{fy.NextReceiptNumber++:D4}";
            // The post-increment puts the counter's current value into the number and leaves the
            // next value on the year record.
            db.PaymentsIn.Add(new PaymentIn { ReceiptNumber = number, CustomerId = customer.Id, SalesInvoiceId = documentId, PaymentDate = date, Amount = amount, PaymentMode = mode, ReferenceNumber = ReferenceBox.Text.Trim(), Notes = NotesBox.Text.Trim(), CreatedBy = App.CurrentUser });
            // Find returns a tracked entity, so its update is saved with the new payment. If no
            // invoice is found, no balance changes.
            if (documentId != null && db.SalesInvoices.Find(documentId) is { } invoice)
            {
                // For example, an invoice of 1000 with 300 already paid and a receipt of 500
                // becomes 800 paid, 200 due and "Partial".
                invoice.AmountPaid += amount;
                (invoice.BalanceDue, invoice.PaymentStatus) = Settle(invoice.GrandTotal, invoice.AmountPaid);
            }
        }
        else
        {
            var vendor = (Vendor)PartyCombo.SelectedItem;
            // Vendor payments use their own counter and the "V" segment, so receipt and voucher
            // numbering are independent.
            number = $"{prefix}/V/{fy.Name}/{fy.NextVoucherNumber++:D4}";
            db.PaymentsOut.Add(new PaymentOut { VoucherNumber = number, VendorId = vendor.Id, PurchaseInvoiceId = documentId, PaymentDate = date, Amount = amount, PaymentMode = mode, ReferenceNumber = ReferenceBox.Text.Trim(), Notes = NotesBox.Text.Trim(), CreatedBy = App.CurrentUser });
            if (documentId != null && db.PurchaseInvoices.Find(documentId) is { } bill)
            {
                bill.AmountPaid += amount;
                (bill.BalanceDue, bill.PaymentStatus) = Settle(bill.GrandTotal, bill.AmountPaid);
            }
        }
        // The counter moves in the same SaveChanges as the payment, so a failed save uses up no number.
        db.SaveChanges();
        MessageBox.Show($"{(IsIn ? "Receipt" : "Payment")} {number} saved!\nAmount: ₹{amount:N2}", "Saved");
        OnBack(this, new RoutedEventArgs());
    }

    private void OnDeletePaymentClick(object sender, RoutedEventArgs e)
    {
        // The delete button's Tag carries the payment id.
        if (sender is not Button { Tag: int id }) return;
        if (MessageBox.Show("Delete this payment? A linked invoice or bill gets its balance back.", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        using var scope = App.Services.CreateScope(); var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // The id is looked up only in the table of the side currently shown.
        if (IsIn && db.PaymentsIn.Find(id) is { } receipt)
        {
            if (receipt.SalesInvoiceId != null && db.SalesInvoices.Find(receipt.SalesInvoiceId) is { } invoice)
            {
                // Reverses the payment, for example 600 paid minus a 400 receipt leaves 200 paid,
                // 800 due on a 1000 invoice and "Partial".
                invoice.AmountPaid -= receipt.Amount;
                (invoice.BalanceDue, invoice.PaymentStatus) = Settle(invoice.GrandTotal, invoice.AmountPaid);
            }
            db.PaymentsIn.Remove(receipt);
        }
        else if (!IsIn && db.PaymentsOut.Find(id) is { } payment)
        {
            if (payment.PurchaseInvoiceId != null && db.PurchaseInvoices.Find(payment.PurchaseInvoiceId) is { } bill)
            {
                bill.AmountPaid -= payment.Amount;
                (bill.BalanceDue, bill.PaymentStatus) = Settle(bill.GrandTotal, bill.AmountPaid);
            }
            db.PaymentsOut.Remove(payment);
        }
        // If nothing was found, this saves nothing and the list just reloads.
        db.SaveChanges();
        LoadList();
    }

    private void OnPrintReceiptClick(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: int id }) return;
        using var scope = App.Services.CreateScope(); var db = scope.ServiceProvider.GetRequiredService<IxsaRioDbContext>();
        // Customer and invoice are loaded with the receipt for the PDF generator.
        var receipt = db.PaymentsIn.Include(p => p.Customer).Include(p => p.SalesInvoice).FirstOrDefault(p => p.Id == id);
        if (receipt == null) return;
        var company = db.Companies.FirstOrDefault();
        if (company == null) { MessageBox.Show("No company profile. Fill in the Company Profile before printing."); return; }
        // The template name is read from the "DefaultInvoiceTemplate" setting, falling back to
        // "ClassicTaxInvoice".
        var template = db.AppSettings.FirstOrDefault(s => s.Key == "DefaultInvoiceTemplate")?.Value ?? "ClassicTaxInvoice";
        InvoicePdfGenerator.GenerateAndOpenReceipt(receipt, company, template);
    }

    /// <summary>
    /// Also used after save and on direction change, so each exit from the form reloads the list.
    /// </summary>
    private void OnBack(object sender, RoutedEventArgs e) { FormPanel.Visibility = Visibility.Collapsed; ListPanel.Visibility = Visibility.Visible; LoadList(); }
}
