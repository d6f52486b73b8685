// Stand-in for the QuestPDF library: value types and the container slot.

namespace QuestPDF.Infrastructure;

public enum LicenseType { Community }

/// <summary>A slot that takes one element; the fluent extension methods fill it.</summary>
public interface IContainer { }

/// <summary>Text style whose unset parts are taken from the enclosing default.</summary>
public sealed class TextStyle
{
    internal float? Size;
    internal string? Family;
    internal string? Color;
    internal bool? IsBold;
    internal bool? IsItalic;

    public TextStyle FontSize(float value) { Size = value; return this; }
    public TextStyle FontFamily(string value) { Family = value; return this; }
    public TextStyle FontColor(string value) { Color = value; return this; }

    /// <summary>This style's set parts over the fallback's.</summary>
    internal TextStyle Over(TextStyle? fallback) => fallback == null ? this : new TextStyle
    {
        Size = Size ?? fallback.Size,
        Family = Family ?? fallback.Family,
        Color = Color ?? fallback.Color,
        IsBold = IsBold ?? fallback.IsBold,
        IsItalic = IsItalic ?? fallback.IsItalic
    };
}
