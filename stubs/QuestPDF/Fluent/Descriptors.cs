// Stand-in for the QuestPDF library: descriptors handed to the layout lambdas.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

public sealed class ColumnDescriptor
{
    private readonly Layout.Column _column;
    internal ColumnDescriptor(Layout.Column column) => _column = column;

    /// <summary>
    /// QuestPDF's column descriptor also offers Spacing; this one has none, so items always touch.
    /// </summary>
    public IContainer Item()
    {
        var item = new Container();
        _column.Items.Add(item);
        return item;
    }
}

public sealed class RowDescriptor
{
    private readonly Layout.Row _row;
    internal RowDescriptor(Layout.Row row) => _row = row;

    private IContainer Item(ItemKind kind, float size)
    {
        var item = new Container();
        _row.Items.Add((kind, size, item));
        return item;
    }

    public IContainer RelativeItem(float size = 1) => Item(ItemKind.Relative, size);
    public IContainer ConstantItem(float size) => Item(ItemKind.Constant, size);
    public IContainer AutoItem() => Item(ItemKind.Auto, 0);
}

/// <summary>The table, or its header when handed to the Header lambda.</summary>
public sealed class TableDescriptor
{
    private readonly Layout.Table _table;
    private readonly bool _header;
    internal TableDescriptor(Layout.Table table, bool header) => (_table, _header) = (table, header);

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(_table));

    /// <summary>
    /// QuestPDF hands the header lambda a cell-only descriptor; here it gets a full TableDescriptor
    /// whose Cell adds to the header cells.
    /// </summary>
    public void Header(Action<TableDescriptor> handler) => handler(new TableDescriptor(_table, header: true));

    /// <summary>The next cell in reading order.</summary>
    public IContainer Cell()
    {
        var cell = new Container();
        (_header ? _table.HeaderCells : _table.Cells).Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly Layout.Table _table;
    internal TableColumnsDefinitionDescriptor(Layout.Table table) => _table = table;

    public void ConstantColumn(float width) => _table.Columns.Add((true, width));
    public void RelativeColumn(float size = 1) => _table.Columns.Add((false, size));
}

public sealed class ImageDescriptor
{
    private readonly Layout.Image _image;
    internal ImageDescriptor(Layout.Image image) => _image = image;

    /// <summary>Scales the image, keeping its proportions, to fit the space it is given.</summary>
    public void FitArea() => _image.FitArea = true;
}

public sealed class LineDescriptor
{
    private readonly Line _line;
    internal LineDescriptor(Line line) => _line = line;

    public void LineColor(string color) => _line.Color = color;
}
