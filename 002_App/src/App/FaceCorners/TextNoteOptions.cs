using Autodesk.Revit.DB;

namespace App.FaceCorners;

/// <summary>
/// Immutable set of text-note formatting values; the constructor stores each argument as given
/// without checking it.
/// </summary>
internal sealed class TextNoteOptions
{
    public TextNoteOptions(
        string text,
        string fontName,
        double textSize,
        bool bold,
        bool italic,
        bool underline,
        HorizontalAlignmentStyle horizontalAlignment,
        VerticalAlignmentStyle verticalAlignment,
        Color textColor,
        Color backgroundColor,
        bool boxed,
        bool outlined,
        bool wordWrap,
        bool shadowed,
        double? numericValue = null,
        string numberFormat = null)
    {
        Text = text;
        FontName = fontName;
        TextSize = textSize;
        Bold = bold;
        Italic = italic;
        Underline = underline;
        HorizontalAlignment = horizontalAlignment;
        VerticalAlignment = verticalAlignment;
        TextColor = textColor;
        BackgroundColor = backgroundColor;
        Boxed = boxed;
        Outlined = outlined;
        WordWrap = wordWrap;
        Shadowed = shadowed;
        NumericValue = numericValue;
        NumberFormat = numberFormat;
    }

    public string Text { get; }

    public string FontName { get; }

    public double TextSize { get; }

    public bool Bold { get; }

    public bool Italic { get; }

    public bool Underline { get; }

    public HorizontalAlignmentStyle HorizontalAlignment { get; }

    public VerticalAlignmentStyle VerticalAlignment { get; }

    public Color TextColor { get; }

    public Color BackgroundColor { get; }

    public bool Boxed { get; }

    public bool Outlined { get; }

    public bool WordWrap { get; }

    public bool Shadowed { get; }

    /// <summary>
    /// The cell's number, when its text reads as one; null otherwise.
    /// </summary>
    public double? NumericValue { get; }

    /// <summary>
    /// The Excel number format that goes with <see cref="NumericValue"/>.
    /// </summary>
    public string NumberFormat { get; }
}
