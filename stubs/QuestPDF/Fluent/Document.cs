// Stand-in for the QuestPDF library: documents, page sets and their slots.
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

public sealed class Document
{
    private readonly List<PageDescriptor> _pageSets = new();

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(new DocumentContainer(document._pageSets));
        return document;
    }

    /// <summary>
    /// No licence setting is checked before rendering, unlike QuestPDF, which throws when
    /// QuestPDF.Settings.License has not been set.
    /// </summary>
    public void GeneratePdf(string filePath) => PdfRenderer.Render(_pageSets, filePath);

    private sealed class DocumentContainer(List<PageDescriptor> pageSets) : IDocumentContainer
    {
        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            pageSets.Add(page);
        }
    }
}

public interface IDocumentContainer
{
    /// <summary>Adds a page set: its content runs over as many pages as it needs, each with the header and footer.</summary>
    void Page(Action<PageDescriptor> handler);
}

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float Left, Top, Right, Bottom;
    internal TextStyle Style = new();
    internal readonly Container HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

    public void Size(PageSize size) => PageSize = size;
    public void Margin(float value) => Left = Top = Right = Bottom = value;
    public void MarginHorizontal(float value) => Left = Right = value;
    public void MarginTop(float value) => Top = value;
    public void MarginBottom(float value) => Bottom = value;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style(new TextStyle());
    public IContainer Header() => HeaderSlot;
    public IContainer Content() => ContentSlot;
    public IContainer Footer() => FooterSlot;
}
