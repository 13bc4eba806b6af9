using System.Collections.Generic;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// The words the stage tool uses to describe what a call did.
/// </summary>
internal static class StageReport
{
    /// <summary>
    /// Records one palette's outcome as a named change.
    /// </summary>
    /// <param name="paletteName">The palette as the caller named it, for example <c>properties</c>, which becomes <c>properties shown</c> in the sentence.</param>
    /// <param name="wantedShow">The palette's wanted state.</param>
    /// <param name="outcome">What happened to the request for the wanted state.</param>
    /// <param name="changes">Where the names go, so the tool stays in charge of its own list.</param>
    /// <param name="palettesScheduled">Set to true when the change was scheduled.</param>
    /// <returns>The state the palette was asked to reach, or <c>null</c> when nothing was scheduled.</returns>
    public static bool? RecordPalette(string paletteName, bool wantedShow, PaletteSetOutcome outcome, ICollection<string> changes, ref bool palettesScheduled)
    {
        // The wanted state, not the outcome, picks the word, so "already hidden" and "hidden" read
        // alike apart from "already".
        string word = wantedShow ? "shown" : "hidden";

        switch (outcome)
        {
            // Only a scheduled change sets the flag and returns a state; the summary then warns
            // that the palettes settle after the answer.
            case PaletteSetOutcome.Scheduled:
                changes.Add($"{paletteName} {word}");
                palettesScheduled = true;
                return wantedShow;
            // An already-set palette is named as a change, so the summary says "Stage set" even
            // when nothing moved, but null is returned because nothing was scheduled.
            case PaletteSetOutcome.AlreadySet:
                changes.Add($"{paletteName} already {word}");
                return null;
            // Any other outcome adds no change here; the caller is expected to report it as a
            // warning.
            default:
                return null;
        }
    }

    /// <summary>
    /// The one-line summary of a call.
    /// </summary>
    /// <param name="isEmptyPlan">True when the caller asked for nothing, which turns the answer into a description of the stage rather than a record of change.</param>
    /// <param name="changes">What was done, named.</param>
    /// <param name="warnings">What was asked and could not be done.</param>
    /// <param name="palettesScheduled">True when a palette change was scheduled this call, so the text can say the next call shows where it reached.</param>
    /// <returns>The one-line summary.</returns>
    public static string FormatSummary(bool isEmptyPlan, IReadOnlyList<string> changes, IReadOnlyList<string> warnings, bool palettesScheduled)
    {
        // An empty plan ignores changes and warnings entirely, since nothing was asked that could
        // have failed.
        if (isEmptyPlan)
        {
            return "Stage state read; nothing was changed.";
        }

        // Warnings are joined with a space, so each warning is expected to be a sentence ending in
        // its own full stop.
        string held = warnings.Count > 0 ? $" {string.Join(" ", warnings)}" : string.Empty;

        // With warnings but no changes the text becomes, for example, "Stage was not changed. Tab
        // X not found."
        if (changes.Count == 0)
        {
            return $"Stage was not changed.{held}";
        }

        // This note is added only after at least one change, because a palette change is always
        // listed in changes.
        string settling = palettesScheduled ? " The palettes change a moment after this answer: the next call shows the state that Revit reached." : string.Empty;

        return $"Stage set: {string.Join(", ", changes)}.{held}{settling}";
    }
}
