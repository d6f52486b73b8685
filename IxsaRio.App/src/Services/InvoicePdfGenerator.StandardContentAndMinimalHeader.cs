/*
 * Lays out two parts of an invoice PDF with QuestPDF: the item table with its totals box, and a
 * compact header with seller, document and buyer details. StdContent reads ShowGST(template) once
 * and uses it to choose both the table layout and whether tax rows appear in the totals box, so
 * the two always agree. MinHeader puts the logo and company details on the left and the document
 * title and invoice facts on the right, then draws a billed-to block between two rules. Each
 * method fills the container it is given with a single column, and both rely on shared helpers
 * such as TD, SR, GetDocLabel and the header-cell builders.
 */
using System;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Models;
using IxsaRio.Core.Helpers;

namespace IxsaRio.App.Services
{
    public static partial class InvoicePdfGenerator
    {
        /// <summary>
        /// Renders the item rows, the amount in words, notes and payment status, and a fixed-width
        /// totals box, all stacked in one column below the header.
        /// </summary>
        static void StdContent(IContainer c, SalesInvoice inv, string template)
        {
            // Computed once so the column set, the header cells and the CGST/SGST/IGST/Cess rows
            // all follow the same template decision.
            bool gst = ShowGST(template);
            c.Column(col => {
                col.Item().Table(table => {
                    if (gst) {
                        table.ColumnsDefinition(cd => {
                            // Ten columns, with only the description relative so it takes the
                            // remaining width. QuestPDF places table cells in order, so the ten
                            // header cells and ten TD calls per item must match this count or
                            // cells shift into the wrong columns.
                            cd.ConstantColumn(24); cd.RelativeColumn(4); cd.ConstantColumn(48);
                            cd.ConstantColumn(42); cd.ConstantColumn(30); cd.ConstantColumn(60);
                            cd.ConstantColumn(52); cd.ConstantColumn(60); cd.ConstantColumn(36);
                            cd.ConstantColumn(62);
                        });
                        table.Header(h => {
                            // The local function captures the header container h, so each call
                            // only passes the label text and the right-align flag.
                            void hc(string t, bool r) => LightHeaderCell(h, t, r);
                            hc("S.No",false); hc("Item Description",false); hc("HSN",false);
                            hc("Qty",true); hc("Unit",false); hc("Rate (Rs)",true);
                            hc("Disc%",true); hc("Taxable (Rs)",true); hc("Tax%",true); hc("Amount (Rs)",true);
                        });
                        // A null Items list leaves the table with just its header row.
                        if (inv.Items != null) {
                            int idx = 0;
                            foreach (var item in inv.Items) {
                                // Incremented before use, so serial numbers start at 1.
                                idx++;
                                TD(table, "#FFFFFF", idx.ToString(),false,false);
                                TD(table, "#FFFFFF", item.ProductName??"",false,false);
                                TD(table, "#FFFFFF", item.HSNCode??"",false,false);
                                TD(table, "#FFFFFF", item.Quantity.ToString("N2"),true,false);
                                TD(table, "#FFFFFF", item.Unit??"",false,false);
                                TD(table, "#FFFFFF", item.Rate.ToString("N2"),true,false);
                                // Zero or negative discounts print "-"; a DiscountPercent of 12.5
                                // prints "12.5%" with one decimal from N1.
                                TD(table, "#FFFFFF", item.DiscountPercent>0?$"{item.DiscountPercent:N1}%":"-",true,false);
                                TD(table, "#FFFFFF", item.TaxableAmount.ToString("N2"),true,false);
                                // GSTRate is interpolated without a format string, so it prints
                                // exactly as its type renders it, followed by "%".
                                TD(table,"#FFFFFF",$"{item.GSTRate}%",true,false);
                                TD(table,"#FFFFFF",item.TotalAmount.ToString("N2"),true,true);
                            }
                        }
                    } else {
                        // The non-GST layout has seven columns with a wider description weight and
                        // wider rate and amount columns; its seven header cells and seven TD calls
                        // per item must stay in step with this definition.
                        table.ColumnsDefinition(cd => {
                            cd.ConstantColumn(26); cd.RelativeColumn(5); cd.ConstantColumn(52);
                            cd.ConstantColumn(48); cd.ConstantColumn(34); cd.ConstantColumn(72); cd.ConstantColumn(76);
                        });
                        table.Header(h => {
                            // This branch uses LightHeaderCellAlt for its header cells, while the
                            // GST branch uses LightHeaderCell.
                            void hc(string t, bool r) => LightHeaderCellAlt(h, t, r);
                            hc("S.No",false); hc("Item Description",false); hc("HSN",false);
                            hc("Qty",true); hc("Unit",false); hc("Rate (Rs)",true); hc("Amount (Rs)",true);
                        });
                        if (inv.Items != null) {
                            int idx = 0;
                            foreach (var item in inv.Items) {
                                idx++;
                                TD(table,"#FFFFFF",idx.ToString(),false,false);
                                TD(table,"#FFFFFF",item.ProductName??"",false,false);
                                TD(table,"#FFFFFF",item.HSNCode??"",false,false);
                                TD(table,"#FFFFFF",item.Quantity.ToString("N2"),true,false);
                                TD(table,"#FFFFFF",item.Unit??"",false,false);
                                TD(table,"#FFFFFF",item.Rate.ToString("N2"),true,false);
                                TD(table,"#FFFFFF",item.TotalAmount.ToString("N2"),true,true);
                            }
                        }
                    }
                });
                // Adds a 12-point vertical gap between the table and the summary row.
                col.Item().Height(12);
                col.Item().Row(row => {
                    row.RelativeItem().Column(left => {
                        // The amount in words is built from GrandTotal, the same value shown in
                        // the TOTAL band.
                        left.Item().Text(NumberToWords.ConvertToIndianWords(inv.GrandTotal)).FontSize(8.5f).Bold().Italic();
                        left.Item().PaddingTop(4).Text("Thanks for your Business!").FontSize(8f).FontColor("#555555");
                        if (!string.IsNullOrEmpty(inv.Notes)) {
                            left.Item().PaddingTop(6).Text(t => {
                                t.Span("Notes: ").Bold().FontSize(8f);
                                t.Span(inv.Notes).FontSize(8f);
                            });
                        }
                        // The Paid and Due line is printed only inside this branch, so AmountPaid
                        // and BalanceDue are hidden whenever PaymentStatus is null or empty.
                        if (!string.IsNullOrEmpty(inv.PaymentStatus)) {
                            left.Item().PaddingTop(8).Text(t => {
                                t.Span("Status: ").Bold().FontSize(8f);
                                t.Span(inv.PaymentStatus).FontSize(8f);
                            });
                            left.Item().Text(t => {
                                t.Span("Paid: Rs.").Bold().FontSize(8f);
                                t.Span(inv.AmountPaid.ToString("N2")).FontSize(8f);
                                t.Span("   Due: Rs.").Bold().FontSize(8f);
                                t.Span(inv.BalanceDue.ToString("N2")).FontSize(8f);
                            });
                        }
                    });
                    // A 12-point spacer separates the flexible text column from the totals box,
                    // which is fixed at 205 points wide.
                    row.ConstantItem(12);
                    row.ConstantItem(205).Border(1).BorderColor("#AAAAAA").Column(t => {
                        SR(t,"Sub Total (Rs)",inv.SubTotal.ToString("N2"));
                        // The discount row appears only for a positive DiscountAmount and is
                        // written with a leading "- ".
                        if (inv.DiscountAmount > 0)
                            SR(t,"Discount (-)",$"- {inv.DiscountAmount:N2}");
                        if (gst) {
                            // Intra-state invoices split tax into CGST and SGST rows, while
                            // inter-state invoices show a single IGST row. None of these rows
                            // appear when gst is false.
                            if (!inv.IsInterState) {
                                SR(t,"CGST",inv.TotalCGST.ToString("N2"));
                                SR(t,"SGST",inv.TotalSGST.ToString("N2"));
                            } else {
                                SR(t,"IGST",inv.TotalIGST.ToString("N2"));
                            }
                            if (inv.TotalCess > 0)
                                SR(t,"Cess",inv.TotalCess.ToString("N2"));
                        }
                        // Any nonzero round-off is shown, whether positive or negative; for
                        // example, -0.40 prints as "-0.40".
                        if (inv.RoundOff != 0)
                            SR(t,"Round Off",inv.RoundOff.ToString("N2"));
                        // The TOTAL band sits last in the box and gives the amount a fixed
                        // 95-point right-aligned slot.
                        t.Item().Background("#1565C0").PaddingVertical(6).PaddingHorizontal(7).Row(r => {
                            r.RelativeItem().Text("TOTAL").FontSize(10).Bold().FontColor("#FFFFFF");
                            r.ConstantItem(95).AlignRight().Text($"Rs. {inv.GrandTotal:N2}").FontSize(11).Bold().FontColor("#FFFFFF");
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Builds the header. copyLabel is optional text shown under the document title, and
        /// template selects that title through GetDocLabel.
        /// </summary>
        static void MinHeader(IContainer c,SalesInvoice inv,Company co,string template,string copyLabel)
        {
            c.Column(col=>{
                col.Item().Row(r=>{
                    r.ConstantItem(68).AlignMiddle().PaddingRight(8).Column(logo=>{
                        // Uses the logo bytes when they are present and non-empty. Otherwise it
                        // draws a 54-point placeholder box showing the first character of the
                        // company name (for example "A" for "Acme"), or "Y" when the name is
                        // empty.
                        if(co.Logo!=null&&co.Logo.Length>0)
                            logo.Item().MaxHeight(55).MaxWidth(62).Image(co.Logo).FitArea();
                        else
                            logo.Item().Width(54).Height(54).Border(1).BorderColor("#DDDDDD")
                                .AlignCenter().AlignMiddle().Text(co.CompanyName.Length>0?co.CompanyName[0].ToString():"Y").FontSize(24).Bold().FontColor("#BBBBBB");
                    });
                    r.RelativeItem().Column(left=>{
                        left.Item().Text(co.CompanyName).FontSize(14).Bold();
                        if(!string.IsNullOrEmpty(co.AddressLine1))left.Item().Text(co.AddressLine1).FontSize(8);
                        // Only City decides whether this line appears; State and PinCode are
                        // interpolated as they stand.
                        if(!string.IsNullOrEmpty(co.City))left.Item().Text($"{co.City}, {co.State} - {co.PinCode}").FontSize(8);
                        if(!string.IsNullOrEmpty(co.Phone))left.Item().Text("Ph: "+co.Phone).FontSize(8);
                        if(!string.IsNullOrEmpty(co.GSTIN))left.Item().PaddingTop(2).Text("GSTIN: "+co.GSTIN).FontSize(8).Bold();
                        if(!string.IsNullOrEmpty(co.PAN))left.Item().Text("PAN: "+co.PAN).FontSize(8);
                    });
                    r.ConstantItem(200).AlignRight().Column(right=>{
                        right.Item().AlignRight().Text(GetDocLabel(template)).FontSize(20).Bold();
                        if(!string.IsNullOrEmpty(copyLabel))right.Item().AlignRight().Text(copyLabel).FontSize(8).FontColor("#888888");
                        right.Item().Height(5);
                        // A missing invoice number prints "---".
                        right.Item().AlignRight().Text(t=>{t.Span("Invoice No.: ").FontSize(8).FontColor("#666666");t.Span(inv.InvoiceNumber??"---").FontSize(8).Bold();});
                        // In a custom .NET date format the "/" characters become the current
                        // culture's date separator.
                        right.Item().AlignRight().Text(t=>{t.Span("Date: ").FontSize(8).FontColor("#666666");t.Span(inv.InvoiceDate.ToString("dd/MM/yyyy")).FontSize(8);});
                        if(inv.DueDate.HasValue)right.Item().AlignRight().Text(t=>{t.Span("Due: ").FontSize(8).FontColor("#666666");t.Span(inv.DueDate.Value.ToString("dd/MM/yyyy")).FontSize(8);});
                        // Place of supply falls back to the company State, then to "---".
                        right.Item().AlignRight().Text(t=>{t.Span("Place: ").FontSize(8).FontColor("#666666");t.Span(inv.PlaceOfSupply??co.State??"---").FontSize(8);});
                        // Uses the same IsInterState flag that chooses between CGST/SGST and IGST
                        // rows in StdContent.
                        right.Item().AlignRight().Text(t=>{t.Span("Type: ").FontSize(8).FontColor("#666666");t.Span(inv.IsInterState?"Inter-State (IGST)":"Intra-State").FontSize(8);});
                    });
                });
                col.Item().Height(6);
                // A 2-point black rule with 6-point spacers above and below separates the seller
                // block from the buyer block.
                col.Item().BorderTop(2).BorderColor("#000000");
                col.Item().Height(6);
                col.Item().Row(pr=>{
                    pr.RelativeItem().Column(bt=>{
                        bt.Item().Text("BILLED TO:").FontSize(7.5f).Bold();
                        // Without a customer, only the "BILLED TO:" label is printed.
                        if(inv.Customer!=null){
                            bt.Item().PaddingTop(2).Text(inv.Customer.Name).FontSize(11).Bold();
                            if(!string.IsNullOrEmpty(inv.Customer.AddressLine1))bt.Item().Text(inv.Customer.AddressLine1).FontSize(8);
                            if(!string.IsNullOrEmpty(inv.Customer.AddressLine2))bt.Item().Text(inv.Customer.AddressLine2).FontSize(8);
                            if(!string.IsNullOrEmpty(inv.Customer.City))bt.Item().Text($"{inv.Customer.City}, {inv.Customer.State} - {inv.Customer.PinCode}").FontSize(8);
                            if(!string.IsNullOrEmpty(inv.Customer.GSTIN))bt.Item().Text("GSTIN: "+inv.Customer.GSTIN).FontSize(8).Bold();
                            if(!string.IsNullOrEmpty(inv.Customer.Phone))bt.Item().Text("Ph: "+inv.Customer.Phone).FontSize(8);
                        }
                    });
                });
                col.Item().Height(6);
                // A thin grey rule followed by a 3-point gap closes the header before the content
                // that follows.
                col.Item().BorderTop(0.5f).BorderColor("#AAAAAA");
                col.Item().Height(3);
            });
        }
    }
}
