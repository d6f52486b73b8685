// Stand-in for the QuestPDF library: page sizes and colours.

namespace QuestPDF.Helpers;

/// <summary>Page size in points.</summary>
public sealed class PageSize
{
    public float Width { get; }
    public float Height { get; }
    public PageSize(float width, float height) { Width = width; Height = height; }
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
}

public static class PageSizes
{
    public static PageSize A4 => new(595.28f, 841.89f);
}

public static class Colors
{
    public const string White = "#FFFFFF";
}
