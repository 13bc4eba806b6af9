/*
 * Translates English change-detail text into the language of a given IPluginStrings, one fragment
 * at a time. The text is split on "; ", and each trimmed fragment is first compared with the fixed
 * English phrases, then tried against the regex patterns in a fixed order. Each regex hit passes
 * its captured values to the matching formatter on strings. Fragments that match nothing come back
 * unchanged, and the results are joined again with "; ".
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Lormetra.WhatsChanged.Core.Localization;

/// <summary>
/// Localizes change details produced by the plugin (English canonical form).
/// Plugin output uses English fragments and join separator "; ".
/// </summary>
public static partial class ChangeDetailsLocalizer
{
    /// <summary>
    /// Reference English instance whose fixed phrases are the matching keys, so recognition follows
    /// the English wording rather than copies of it.
    /// </summary>
    private static readonly EnglishPluginStrings English = new();

    public static string Localize(string? canonicalDetails, IPluginStrings strings)
    {
        // Null, empty or whitespace input is returned as given, so null in gives null out.
        if (string.IsNullOrWhiteSpace(canonicalDetails))
            return canonicalDetails!;

        // An English target needs no work, and skipping it also leaves the original spacing
        // untouched, since the split-and-trim path below would alter it.
        if (strings is EnglishPluginStrings)
            return canonicalDetails;

        // Only the exact "; " separator splits, so a bare ";" stays inside a fragment.
        var parts = canonicalDetails.Split("; ", StringSplitOptions.None);
        var localized = parts.Select(part => LocalizePart(part.Trim(), strings)).ToArray();
        return string.Join("; ", localized);
    }

    private static string LocalizePart(string part, IPluginStrings strings)
    {
        // Exact, case-sensitive phrase matches are checked before any pattern.
        if (string.Equals(part, English.DetailsNewElement, StringComparison.Ordinal))
            return strings.DetailsNewElement;
        if (string.Equals(part, English.DetailsElementRemoved, StringComparison.Ordinal))
            return strings.DetailsElementRemoved;
        if (string.Equals(part, English.DetailsGeometryChanged, StringComparison.Ordinal))
            return strings.DetailsGeometryChanged;
        if (string.Equals(part, English.DetailsLocationChanged, StringComparison.Ordinal))
            return strings.DetailsLocationChanged;
        if (string.Equals(part, English.DetailsParametersChanged, StringComparison.Ordinal))
            return strings.DetailsParametersChanged;
        if (string.Equals(part, English.DetailsLinkFileReplaced, StringComparison.Ordinal))
            return strings.DetailsLinkFileReplaced;

        // The captured description is passed through without translation.
        var deletedUnavailable = DeletedDocumentUnavailablePattern().Match(part);
        if (deletedUnavailable.Success)
            return strings.DetailsDeletedDocumentUnavailable(deletedUnavailable.Groups[1].Value);

        var deletedLastKnown = DeletedLastKnownPattern().Match(part);
        if (deletedLastKnown.Success)
            return strings.DetailsDeletedLastKnown(deletedLastKnown.Groups[1].Value);

        // The int parse rejects values too large for int, and such a fragment falls through to be
        // returned unchanged; for example, "Moved: 250 mm" gives DetailsMoved(250).
        var movedMm = MovedPattern().Match(part);
        if (movedMm.Success
            && int.TryParse(movedMm.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var mm))
        {
            return strings.DetailsMoved(mm);
        }

        // The number groups allow no sign, so a negative delta such as "ΔX -5 mm" never matches. A
        // group like "1.2.3" matches the regex but fails the invariant-culture parse, so the whole
        // fragment falls through.
        var delta = DeltaPattern().Match(part);
        if (delta.Success
            && double.TryParse(delta.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dx)
            && double.TryParse(delta.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dy)
            && double.TryParse(delta.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dz))
        {
            return strings.DetailsDelta(dx, dy, dz);
        }

        // The two-value form must come before the single form, because "Type: (.+)" would also
        // match "Type: A → B" and capture "A → B" whole. The greedy first group splits at the last
        // arrow: "Type: W1 → W2 → W3" gives "W1 → W2" and "W3".
        var typeChange = TypePattern().Match(part);
        if (typeChange.Success)
            return strings.DetailsTypeChange(
                LocalizeValue(typeChange.Groups[1].Value, strings),
                LocalizeValue(typeChange.Groups[2].Value, strings));

        var typeSingle = TypeSinglePattern().Match(part);
        if (typeSingle.Success)
            return strings.DetailsTypeSingle(LocalizeValue(typeSingle.Groups[1].Value, strings));

        var levelChange = LevelPattern().Match(part);
        if (levelChange.Success)
            return strings.DetailsLevelChange(
                LocalizeValue(levelChange.Groups[1].Value, strings),
                LocalizeValue(levelChange.Groups[2].Value, strings));

        var levelSingle = LevelSinglePattern().Match(part);
        if (levelSingle.Success)
            return strings.DetailsLevelSingle(LocalizeValue(levelSingle.Groups[1].Value, strings));

        var phaseChange = PhasePattern().Match(part);
        if (phaseChange.Success)
            return strings.DetailsPhaseChange(
                LocalizeValue(phaseChange.Groups[1].Value, strings),
                LocalizeValue(phaseChange.Groups[2].Value, strings));

        var phaseSingle = PhaseSinglePattern().Match(part);
        if (phaseSingle.Success)
            return strings.DetailsPhaseSingle(LocalizeValue(phaseSingle.Groups[1].Value, strings));

        // For example, "... and 12 more" gives DetailsAndMore(12).
        var andMore = AndMorePattern().Match(part);
        if (andMore.Success
            && int.TryParse(andMore.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var more))
        {
            return strings.DetailsAndMore(more);
        }

        // The generic pattern runs last so that the labelled forms above win. Its greedy name
        // group makes "a: b: c → d" yield name "a: b", old "c" and new "d".
        var parameter = ParameterPattern().Match(part);
        if (parameter.Success)
        {
            var name = parameter.Groups[1].Value;
            // A name equal to a label is not formatted as a parameter, and the fragment is
            // returned unchanged instead.
            if (!IsPluginLabel(name))
            {
                return strings.DetailsParameterChange(
                    name,
                    LocalizeValue(parameter.Groups[2].Value, strings),
                    LocalizeValue(parameter.Groups[3].Value, strings));
            }
        }

        // Unrecognized fragments are returned trimmed but otherwise untranslated.
        return part;
    }

    /// <summary>
    /// The comparison is ordinal, so "type" or "LEVEL" do not count as labels.
    /// </summary>
    private static bool IsPluginLabel(string name) =>
        string.Equals(name, "Type", StringComparison.Ordinal)
        || string.Equals(name, "Level", StringComparison.Ordinal)
        || string.Equals(name, "Phase", StringComparison.Ordinal);

    /// <summary>
    /// Trims a captured value and swaps only the English empty-value marker; every other value,
    /// such as a type or level name, is kept as written.
    /// </summary>
    private static string LocalizeValue(string value, IPluginStrings strings)
    {
        var trimmed = value.Trim();
        if (string.Equals(trimmed, English.DetailsEmptyValue, StringComparison.Ordinal))
            return strings.DetailsEmptyValue;
        return trimmed;
    }

    [GeneratedRegex(@"^Moved: (\d+) mm$", RegexOptions.CultureInvariant)]
    private static partial Regex MovedPattern();

    /// <summary>
    /// The Δ characters and the spacing must match exactly, because every pattern is anchored at
    /// both ends.
    /// </summary>
    [GeneratedRegex(@"^ΔX ([\d.]+) mm, ΔY ([\d.]+) mm, ΔZ ([\d.]+) mm$", RegexOptions.CultureInvariant)]
    private static partial Regex DeltaPattern();

    [GeneratedRegex(@"^Type: (.+) → (.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex TypePattern();

    [GeneratedRegex(@"^Type: (.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex TypeSinglePattern();

    [GeneratedRegex(@"^Level: (.+) → (.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex LevelPattern();

    [GeneratedRegex(@"^Level: (.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex LevelSinglePattern();

    [GeneratedRegex(@"^Phase: (.+) → (.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex PhasePattern();

    [GeneratedRegex(@"^Phase: (.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex PhaseSinglePattern();

    [GeneratedRegex(@"^(.+): (.+) → (.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex ParameterPattern();

    [GeneratedRegex(@"^Last known before document was unavailable: (.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex DeletedDocumentUnavailablePattern();

    [GeneratedRegex(@"^Last known: (.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex DeletedLastKnownPattern();

    /// <summary>
    /// The escaped dots match a literal "...", not any three characters.
    /// </summary>
    [GeneratedRegex(@"^\.\.\. and (\d+) more$", RegexOptions.CultureInvariant)]
    private static partial Regex AndMorePattern();
}
