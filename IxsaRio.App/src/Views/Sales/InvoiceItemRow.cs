/*
 * Holds one invoice line and works out its discount, tax and total from quantity, rate and
 * discount percent, raising PropertyChanged so bound views update. Setting Quantity, Rate or
 * DiscountPercent runs Recalculate before announcing the change. The tax split comes from
 * GSTCalculator.CalculateTax, driven by the row's GST rate, cess rate and IsInterState flag.
 * Changing those three does not recompute by itself, so Recalculate must be called after they
 * change.
 */
using System;
using IxsaRio.Core.Helpers;

namespace IxsaRio.App.Views.Sales
{
    /// <summary>
    /// Represents a single row in the invoice item grid.
    /// </summary>
    public class InvoiceItemRow : System.ComponentModel.INotifyPropertyChanged
    {
        private int    _productId;
        private string _productName = "";
        private string _hsnCode     = "";
        private string _unit        = "";
        private decimal _gstRate;
        private decimal _cessRate;
        /// <summary>
        /// A new row starts at quantity 1, but the derived amounts stay 0 until a recalculating
        /// setter or Recalculate runs, because field initializers do not call Recalculate.
        /// </summary>
        private decimal _quantity = 1;
        private decimal _rate;
        private decimal _discountPercent;

        /// <summary>
        /// Has no backing field and raises no change notification, unlike the input properties
        /// below.
        /// </summary>
        public int    SrNo        { get; set; }
        public int    ProductId   { get => _productId;    set { _productId = value;    OnPropertyChanged(nameof(ProductId)); } }
        public string ProductName { get => _productName;  set { _productName = value;  OnPropertyChanged(nameof(ProductName)); } }
        public string HSNCode     { get => _hsnCode;       set { _hsnCode = value;      OnPropertyChanged(nameof(HSNCode)); } }
        public string Unit        { get => _unit;          set { _unit = value;         OnPropertyChanged(nameof(Unit)); } }
        public decimal GSTRate    { get => _gstRate;       set { _gstRate = value;      OnPropertyChanged(nameof(GSTRate)); } }
        public decimal CessRate   { get => _cessRate;      set { _cessRate = value;     OnPropertyChanged(nameof(CessRate)); } }
        public decimal Quantity   { get => _quantity;      set { _quantity = value;     Recalculate(); OnPropertyChanged(nameof(Quantity)); } }
        public decimal Rate       { get => _rate;          set { _rate = value;         Recalculate(); OnPropertyChanged(nameof(Rate)); } }
        public decimal DiscountPercent { get => _discountPercent; set { _discountPercent = value; Recalculate(); OnPropertyChanged(nameof(DiscountPercent)); } }
        /// <summary>
        /// Set only by Recalculate, which raises their change events; assigning them directly
        /// raises nothing and is overwritten by the next recalculation.
        /// </summary>
        public decimal DiscountAmount { get; set; }
        public decimal TaxableAmount  { get; set; }
        public decimal CGSTAmount     { get; set; }
        public decimal SGSTAmount     { get; set; }
        public decimal IGSTAmount     { get; set; }
        public decimal TaxAmount      { get; set; }
        public decimal TotalAmount    { get; set; }
        public bool   IsInterState    { get; set; }

        public void Recalculate()
        {
            // Example: quantity 2, rate 150, discount 10 gives lineTotal 300, DiscountAmount 30.00
            // and TaxableAmount 270. Math.Round's default mode rounds midpoints to even, so 0.125
            // becomes 0.12.
            var lineTotal    = Quantity * Rate;
            DiscountAmount   = Math.Round(lineTotal * DiscountPercent / 100, 2);
            TaxableAmount    = lineTotal - DiscountAmount;
            // The cess share has no property of its own and shows up only inside TaxAmount and
            // TotalAmount.
            var (cgst, sgst, igst, cess) = GSTCalculator.CalculateTax(TaxableAmount, GSTRate, CessRate, IsInterState);
            CGSTAmount       = cgst;
            SGSTAmount       = sgst;
            IGSTAmount       = igst;
            TaxAmount        = cgst + sgst + igst + cess;
            TotalAmount      = TaxableAmount + TaxAmount;
            OnPropertyChanged(nameof(TaxableAmount));
            OnPropertyChanged(nameof(CGSTAmount));
            OnPropertyChanged(nameof(SGSTAmount));
            OnPropertyChanged(nameof(IGSTAmount));
            OnPropertyChanged(nameof(TaxAmount));
            OnPropertyChanged(nameof(TotalAmount));
            OnPropertyChanged(nameof(DiscountAmount));
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new(name));
    }
}
