using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>Arguments of <c>lormetra_get_fingerprint</c>.</summary>
internal sealed class FingerprintArguments : McpDocumentArguments
{
    /// <summary>How long a quick fingerprint may take, if the caller does not say otherwise.</summary>
    public const int DefaultTimeoutSeconds = 10;

    /// <summary>Upper bound of <c>timeoutSeconds</c>, so that a caller cannot tie up Revit.</summary>
    public const int MaxTimeoutSeconds = 60;

    /// <summary>Upper bound of a label, in characters.</summary>
    public const int MaxLabelLength = 40;

    /// <summary>
    /// Accepts "quick" or "full" in any case and with outer spaces; null means quick.
    /// </summary>
    [JsonPropertyName("level")]
    public string? Level { get; set; }

    /// <summary>
    /// Null takes DefaultTimeoutSeconds; an explicit value must lie from 1 to MaxTimeoutSeconds, so
    /// zero or a negative is rejected, never treated as the default.
    /// </summary>
    [JsonPropertyName("timeoutSeconds")]
    public int? TimeoutSeconds { get; set; }

    [JsonPropertyName("save")]
    public string? Save { get; set; }

    /// <summary>
    /// When set, the new fingerprint is compared with the one saved under this label.
    /// </summary>
    [JsonPropertyName("compareTo")]
    public string? CompareTo { get; set; }

    /// <summary>
    /// Only valid together with compareTo; null counts as true, so a compared label is forgotten
    /// unless the caller sends false.
    /// </summary>
    [JsonPropertyName("forget")]
    public bool? Forget { get; set; }

    /// <summary>
    /// Reads and checks the arguments, so that a typo in them fails before a fingerprint and not half way
    /// through one.
    /// </summary>
    public FingerprintPlan Parse()
    {
        var level = FingerprintLevel.Quick;
        if (Level is not null)
        {
            string trimmed = Level.Trim();
            if (string.Equals(trimmed, "quick", StringComparison.OrdinalIgnoreCase))
            {
                level = FingerprintLevel.Quick;
            }
            else if (string.Equals(trimmed, "full", StringComparison.OrdinalIgnoreCase))
            {
                level = FingerprintLevel.Full;
            }
            else
            {
                throw new McpInvalidParamsException("Argument 'level' must be 'quick' or 'full'.");
            }
        }

        // The pattern is false for null, so a missing timeout passes here and gets the default
        // below.
        if (TimeoutSeconds is < 1 or > MaxTimeoutSeconds)
        {
            throw new McpInvalidParamsException(
                $"Argument 'timeoutSeconds' must be a whole number from 1 to {MaxTimeoutSeconds}.");
        }

        string? save = Label(Save, "save");
        string? compareTo = Label(CompareTo, "compareTo");
        // Only an explicit false is rejected without compareTo; forget=true without compareTo
        // passes, because it changes nothing from the default.
        if (Forget == false && compareTo is null)
        {
            throw new McpInvalidParamsException("Argument 'forget' only makes sense together with 'compareTo'.");
        }

        // Every argument is checked before this point, so a bad label fails before a fingerprint
        // is taken rather than half way through one.
        return new FingerprintPlan(
            level,
            TimeSpan.FromSeconds(TimeoutSeconds ?? DefaultTimeoutSeconds),
            save,
            compareTo,
            Forget ?? true);
    }

    /// <summary>
    /// Null means the label was not given; whitespace only, or more than MaxLabelLength characters
    /// after trimming, is an error rather than a silent absence.
    /// </summary>
    private static string? Label(string? value, string argument)
    {
        if (value is null)
        {
            return null;
        }

        string trimmed = value.Trim();
        if (trimmed.Length == 0 || trimmed.Length > MaxLabelLength)
        {
            throw new McpInvalidParamsException(
                $"Argument '{argument}' must be a label of 1 to {MaxLabelLength} characters.");
        }

        // The trimmed form is returned, so " a " and "a" name the same saved fingerprint.
        return trimmed;
    }
}

/// <summary>A field that moved between two fingerprints.</summary>
internal sealed class FingerprintFieldChange
{
    public FingerprintFieldChange(string field, string before, string after)
    {
        Field = field;
        Before = before;
        After = after;
    }

    /// <summary>The dotted field name, for example <c>full.selection.categories.Wall</c>.</summary>
    [JsonPropertyName("field")]
    public string Field { get; }

    [JsonPropertyName("before")]
    public string Before { get; }

    [JsonPropertyName("after")]
    public string After { get; }
}

/// <summary>What differs between two fingerprints of the same model.</summary>
internal sealed class FingerprintDifference
{
    public FingerprintDifference(
        IReadOnlyList<FingerprintFieldChange> differences,
        IReadOnlyList<string> notCompared,
        ModelWatchResult observed)
    {
        Differences = differences;
        NotCompared = notCompared;
        Observed = observed;
    }

    [JsonPropertyName("identical")]
    public bool Identical => Differences.Count == 0;

    /// <summary>What moved, ignoring, for a full fingerprint, the counts that were never taken.</summary>
    [JsonPropertyName("differences")]
    public IReadOnlyList<FingerprintFieldChange> Differences { get; }

    /// <summary>
    /// Why a part was not compared at all, for example when the full counts are missing on one side.
    /// Omitted when empty.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<string> NotCompared { get; }

    /// <summary>
    /// Null makes the serializer drop the field, provided the options ignore nulls, so an empty
    /// list does not show up as "notCompared": [].
    /// </summary>
    [JsonPropertyName("notCompared")]
    public IReadOnlyList<string>? NotComparedForJson => NotCompared.Count > 0 ? NotCompared : null;

    /// <summary>
    /// What the fingerprint observed while it was being taken, in terms of changes: changed elements and
    /// transactions.
    /// </summary>
    [JsonPropertyName("observed")]
    public ModelWatchResult Observed { get; }
}

/// <summary>Compares two fingerprints of the same model and says what moved.</summary>
internal static class FingerprintDiff
{
    /// <summary>
    /// Keys under this prefix hold the full counts, so they are skipped when only one side holds
    /// them.
    /// </summary>
    private const string FullPrefix = "full.";

    /// <summary>
    /// Compares the two. When one of them holds no full counts, the counts are not compared, and for a
    /// full fingerprint that is what <c>notCompared</c> says.
    /// </summary>
    public static FingerprintDifference Compare(Fingerprint before, Fingerprint after, ModelWatchResult observed)
    {
        var notCompared = new List<string>();
        // This is also true when both sides lack counts; the full keys are skipped in either case,
        // but a note is only written when one side was asked for full.
        bool onlyOneHoldsTheCounts = before.Full is null || after.Full is null;
        // Two quick fingerprints have nothing to report here, so the note is only added when at
        // least one side is full level.
        if (onlyOneHoldsTheCounts && (before.Level == FingerprintLevel.Full || after.Level == FingerprintLevel.Full))
        {
            notCompared.Add(
                before.Partial || after.Partial
                    ? "full: not compared, one fingerprint is partial (the deadline ran out before the counts were done)"
                    : "full: not compared, one fingerprint has no counts (it is quick)");
        }

        IReadOnlyDictionary<string, string> leftFields = before.Flatten();
        IReadOnlyDictionary<string, string> rightFields = after.Flatten();
        var differences = new List<FingerprintFieldChange>();
        // This is the union of keys, left order first, with each right-only key once, so a field
        // that exists on only one side still counts as a change.
        foreach (string field in leftFields.Keys.Concat(rightFields.Keys.Where(k => !leftFields.ContainsKey(k))))
        {
            if (onlyOneHoldsTheCounts && field.StartsWith(FullPrefix, StringComparison.Ordinal))
            {
                continue;
            }

            // A field missing on one side shows as "(none)", so a field that came or went reads as
            // none -> value.
            string left = leftFields.TryGetValue(field, out var l) ? l : "(none)";
            string right = rightFields.TryGetValue(field, out var r) ? r : "(none)";
            // The comparison is ordinal, so a difference in case alone counts as a change.
            if (!string.Equals(left, right, StringComparison.Ordinal))
            {
                differences.Add(new FingerprintFieldChange(field, left, right));
            }
        }

        return new FingerprintDifference(differences, notCompared, observed);
    }
}

/// <summary>The result of <c>lormetra_get_fingerprint</c>.</summary>
internal sealed class FingerprintResult
{
    /// <summary>
    /// This caps only the summary line; the JSON still carries every difference.
    /// </summary>
    private const int MaxListedInSummary = 10;

    public FingerprintResult(Fingerprint fingerprint, ModelWatchResult collection, long elapsedMilliseconds)
    {
        Fingerprint = fingerprint;
        Collection = collection;
        ElapsedMilliseconds = elapsedMilliseconds;
    }

    /// <summary>The fingerprint: the model, the quick signals and, at the full level, the counts.</summary>
    [JsonPropertyName("fingerprint")]
    public Fingerprint Fingerprint { get; }

    /// <summary>What the fingerprint itself observed while it was taken; see <see cref="ModelWatchResult" />.</summary>
    [JsonPropertyName("collection")]
    public ModelWatchResult Collection { get; }

    [JsonPropertyName("elapsedMs")]
    public long ElapsedMilliseconds { get; }

    /// <summary>The label the fingerprint was saved under; omitted when it was not saved.</summary>
    [JsonPropertyName("saved")]
    public string? Saved { get; set; }

    /// <summary>The label of the fingerprint it was compared with; omitted when it was not compared.</summary>
    [JsonPropertyName("comparedTo")]
    public string? ComparedTo { get; set; }

    /// <summary>What differs between <see cref="ComparedTo" /> and this fingerprint; omitted when it was not compared.</summary>
    [JsonPropertyName("difference")]
    public FingerprintDifference? Difference { get; set; }

    /// <summary>Anything worth knowing about the collection itself, for example that it changed the model.</summary>
    [JsonPropertyName("warnings")]
    public IReadOnlyList<string>? Warnings { get; set; }

    /// <summary>
    /// The line a person reads. The full JSON goes on after it, so the interesting detail is here, not
    /// buried in a table.
    /// </summary>
    public string Summary()
    {
        Fingerprint fingerprint = Fingerprint;
        var lines = new List<string>();
        // The first line is always written; the view part reads "no active view" when View is
        // null.
        lines.Add(
            $"Fingerprint ({fingerprint.LevelName}{(fingerprint.Partial ? ", partial: the deadline ran out" : string.Empty)}) of '{fingerprint.Document.Title}': "
            + $"{(fingerprint.View is null ? "no active view" : $"view '{fingerprint.View.Name}' ({fingerprint.View.Type})")}, "
            + $"{fingerprint.Selection.Count} selected, document {(fingerprint.Document.IsModified ? "modified" : "not modified")}.");

        FingerprintDifference? difference = Difference;
        if (difference is not null)
        {
            if (difference.Identical)
            {
                lines.Add($"Compared: identical to '{ComparedTo}'.");
            }
            else
            {
                IEnumerable<string> listed = difference.Differences.Take(MaxListedInSummary)
                    .Select(d => $"{d.Field}: {d.Before} -> {d.After}");
                // This is negative or zero when 10 or fewer differ; the "and N more" tail appears
                // only when it is above zero. For example, 13 differences list 10 and add "and 3
                // more".
                int more = difference.Differences.Count - MaxListedInSummary;
                lines.Add(
                    $"Compared with '{ComparedTo}': {difference.Differences.Count} difference(s): {string.Join("; ", listed)}"
                    + (more > 0 ? $"; and {more} more" : string.Empty)
                    + ".");
            }
        }

        // Collecting the fingerprint is meant to be read-only, so any changed element, any commit,
        // or an unmodified document becoming modified triggers the warning.
        if (Collection.ChangedElements > 0 || Collection.CommittedTransactions > 0 || Collection.MarkedModified)
        {
            lines.Add("Warning: collecting the fingerprint changed the document (see 'collection'); this is a bug of the tool.");
        }

        return string.Join(" ", lines);
    }
}
