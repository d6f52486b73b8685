/*
 * Lays out one A4 page with an original invoice half on top and, when copies is at least 2, a cut
 * line and a duplicate half below. HalfPageHalf draws both halves from the same invoice, company
 * and template, and only the caption passed to it differs.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using IxsaRio.Core.Models;

namespace IxsaRio.App.Services;

public static partial class InvoicePdfGenerator
{
    private static void HalfPageCopyPage(PageDescriptor page, SalesInvoice inv, Company? co, string template, int copies = 2)
    {
        page.Size(PageSizes.A4);
        page.MarginHorizontal(22);
        page.MarginTop(12);
        page.MarginBottom(10);
        page.DefaultTextStyle(x => x.FontSize(8).FontFamily("Arial").FontColor("#111111"));

        page.Content().Column(col =>
        {
            col.Item().Element(c => HalfPageHalf(c, inv, co, "ORIGINAL FOR RECIPIENT", template));

            // Any value below 2 prints the original alone. Any value above 2 still adds just one
            // duplicate.
            if (copies >= 2)
            {
                col.Item().PaddingVertical(4).Row(row =>
                {
                    row.AutoItem().Text("✂ ").FontSize(9).FontColor("#BBBBBB");
                    // The two relative items split the width left after the auto-sized text
                    // equally, which centres the caption between them. The top padding lowers each
                    // line towards the text's middle.
                    row.RelativeItem(1).PaddingTop(4).LineHorizontal(0.8f).LineColor("#BBBBBB");
                    row.AutoItem().Text("  ORIGINAL ABOVE  |  DUPLICATE BELOW  ").FontSize(6.5f).FontColor("#BBBBBB").Italic();
                    row.RelativeItem(1).PaddingTop(4).LineHorizontal(0.8f).LineColor("#BBBBBB");
                    row.AutoItem().Text(" ✂").FontSize(9).FontColor("#BBBBBB");
                });

                col.Item().Element(c => HalfPageHalf(c, inv, co, "DUPLICATE COPY", template));
            }
        });
    }
}
