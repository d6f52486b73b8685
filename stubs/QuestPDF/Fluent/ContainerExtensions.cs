// Stand-in for the QuestPDF library: the fluent calls on a container slot.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

public static class ContainerExtensions
{
    private static T Put<T>(IContainer container, T element) where T : Element => ((Container)container).Set(element);

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler) =>
        handler(new ColumnDescriptor(Put(container, new Layout.Column())));

    public static void Row(this IContainer container, Action<RowDescriptor> handler) =>
        handler(new RowDescriptor(Put(container, new Layout.Row())));

    public static void Table(this IContainer container, Action<TableDescriptor> handler) =>
        handler(new TableDescriptor(Put(container, new Layout.Table()), header: false));

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var block = Put(container, new TextBlock());
        var span = new Span { Text = text ?? "" };
        block.Spans.Add(span);
        return new TextBlockDescriptor(span.Style, block);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler) =>
        handler(new TextDescriptor(Put(container, new TextBlock())));

    public static ImageDescriptor Image(this IContainer container, byte[] data) =>
        new(Put(container, new Layout.Image(data)));

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness) =>
        new(Put(container, new Line { Thickness = thickness }));

    public static IContainer Background(this IContainer container, string color) =>
        Put(container, new Background { Color = color });

    // Border calls chained on one border add sides to it, and BorderColor colours them all.
    private static Border Border(IContainer container) =>
        container is Border { Child: null } border ? border : Put(container, new Border());

    public static IContainer Border(this IContainer container, float value)
    {
        var border = Border(container);
        border.Left = border.Top = border.Right = border.Bottom = value;
        return border;
    }

    public static IContainer BorderTop(this IContainer container, float value) { var b = Border(container); b.Top = value; return b; }
    public static IContainer BorderBottom(this IContainer container, float value) { var b = Border(container); b.Bottom = value; return b; }
    public static IContainer BorderColor(this IContainer container, string color) { var b = Border(container); b.Color = color; return b; }

    /// <summary>
    /// These take points only, whereas QuestPDF's padding, size and border methods also accept an
    /// optional Unit argument.
    /// </summary>
    public static IContainer Padding(this IContainer container, float value) =>
        Put(container, new Padding { Left = value, Top = value, Right = value, Bottom = value });
    public static IContainer PaddingVertical(this IContainer container, float value) => Put(container, new Padding { Top = value, Bottom = value });
    public static IContainer PaddingHorizontal(this IContainer container, float value) => Put(container, new Padding { Left = value, Right = value });
    public static IContainer PaddingTop(this IContainer container, float value) => Put(container, new Padding { Top = value });
    public static IContainer PaddingBottom(this IContainer container, float value) => Put(container, new Padding { Bottom = value });
    public static IContainer PaddingLeft(this IContainer container, float value) => Put(container, new Padding { Left = value });
    public static IContainer PaddingRight(this IContainer container, float value) => Put(container, new Padding { Right = value });

    public static IContainer AlignCenter(this IContainer container) => Put(container, new Alignment { Horizontal = HAlign.Center });
    public static IContainer AlignRight(this IContainer container) => Put(container, new Alignment { Horizontal = HAlign.Right });
    public static IContainer AlignMiddle(this IContainer container) => Put(container, new Alignment { Middle = true });

    public static IContainer Width(this IContainer container, float value) => Put(container, new Constrained { Width = value });
    public static IContainer Height(this IContainer container, float value) => Put(container, new Constrained { Height = value });
    public static IContainer MaxWidth(this IContainer container, float value) => Put(container, new Constrained { MaxWidth = value });
    public static IContainer MaxHeight(this IContainer container, float value) => Put(container, new Constrained { MaxHeight = value });
}
