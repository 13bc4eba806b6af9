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
        double? leaderWidth = null,
        string tag = null)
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
        LeaderWidth = leaderWidth;
        Tag = tag;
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

    public double? LeaderWidth { get; }

    /// <summary>
    /// Optional free-form label that defaults to null.
    /// </summary>
    public string Tag { get; }
}
