namespace Lormetra.Mcp.Adapter.Dialogs;

/// <summary>
/// The text of a dialog: its labels, in the order they were read, as
/// plain text with one line per label.
/// </summary>
internal static class DialogText
{
    /// <summary>Longest text returned for one dialog, in characters.</summary>
    public const int MaxLength = 2000;

    public static string Build(IReadOnlyList<DialogControl> controls)
    {
        var text = new System.Text.StringBuilder();
        string? previous = null;
        foreach (var control in controls)
        {
            // Only text labels go into the text; buttons and other controls are reported
            // separately.
            if (control.Kind != ControlKind.Text) continue;
            if (!DialogGuard.IsListed(control)) continue;
            var name = control.Name.Trim();
            // Consecutive identical labels are collapsed; the same label further apart is kept.
            if (name.Length == 0 || name == previous) continue;
            previous = name;

            if (text.Length > 0) text.Append('\n');
            text.Append(name);
            // The check follows the append, so the cut can land inside a label; the result is at
            // most 2000 characters plus the marker.
            if (text.Length > MaxLength)
            {
                return text.ToString(0, MaxLength) + "... (cut)";
            }
        }
        return text.ToString();
    }
}
