/*
 * Holds one immutable set of text formatting: the text itself, font and size, style flags,
 * alignment, Revit colours and per-side borders, plus an optional number and its format.
 */
using Autodesk.Revit.DB;

namespace App.FaceCorners;

internal sealed class TextNoteOptions
{
    /// <summary>
    /// Stores every argument as given, with no validation, so null text, fonts or colours pass
    /// through unchanged. The last two parameters may be omitted and then stay null.
    /// </summary>
    public TextNoteOptions(
        string text,
        string fontName,
        double textSize,
        bool bold,
        bool italic,
        bool underline,
        HorizontalAlignmentStyle horizontalAlignment,
        VerticalAlignmentStyle verticalAlignment,
        Color backgroundColor,
        Color textColor,
        bool hasTopBorder,
        bool hasBottomBorder,
        bool hasLeftBorder,
        bool hasRightBorder,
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
        BackgroundColor = backgroundColor;
        TextColor = textColor;
        HasTopBorder = hasTopBorder;
        HasBottomBorder = hasBottomBorder;
        HasLeftBorder = hasLeftBorder;
        HasRightBorder = hasRightBorder;
        NumericValue = numericValue;
        NumberFormat = numberFormat;
    }

    public string Text { get; }

    public string FontName { get; }

    public double TextSize { get; }

    public bool Bold { get; }

    public bool Italic { get; }

    public bool Underline { get; }

    /// <summary>
    /// The alignments use the Revit DB enums, so these values can be handed to Revit text settings
    /// without conversion.
    /// </summary>
    public HorizontalAlignmentStyle HorizontalAlignment { get; }

    public VerticalAlignmentStyle VerticalAlignment { get; }

    public Color BackgroundColor { get; }

    public Color TextColor { get; }

    /// <summary>
    /// Each side of the border is set independently, allowing any combination from none to all
    /// four.
    /// </summary>
    public bool HasTopBorder { get; }

    public bool HasBottomBorder { get; }

    public bool HasLeftBorder { get; }

    public bool HasRightBorder { get; }

    /// <summary>
    /// The cell's number, when its text reads as one; null otherwise.
    /// </summary>
    public double? NumericValue { get; }

    /// <summary>
    /// The Excel number format that goes with <see cref="NumericValue"/>.
    /// </summary>
    public string NumberFormat { get; }
}
