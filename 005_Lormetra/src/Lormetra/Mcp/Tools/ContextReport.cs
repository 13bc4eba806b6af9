/*
 * Turns what the Revit add-in reports into the reply for lormetra_get_context: DocumentInfo
 * describes each open document, and DocumentContext carries the detail of the one targeted
 * document. DocumentContext.Create keeps a selection only for the active document, capped at
 * MaxSelectedIds. Build pairs a one-paragraph text summary with a ContextSnapshot whose JSON names
 * come from the property attributes. The text covers the target's title, active view and selection
 * (at most 20 ids), then every open document.
 */
using System.Globalization;
using System.Text;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>A document as seen by the Revit add-in: its title plus which one model interactions go to.</summary>
internal sealed class DocumentInfo
{
    public DocumentInfo(string title, bool isActive, bool isFamily)
    {
        Title = title;
        IsActive = isActive;
        IsFamily = isFamily;
    }

    [JsonPropertyName("title")]
    public string Title { get; }

    [JsonPropertyName("isActive")]
    public bool IsActive { get; }

    [JsonPropertyName("isFamily")]
    public bool IsFamily { get; }
}

/// <summary>
/// Everything the report needs about one document, decoupled from Revit.
/// </summary>
internal sealed class DocumentContext
{
    /// <summary>
    /// SelectionTruncated is null when no selection list was kept, as for an inactive document.
    /// Otherwise it compares the full count with the kept ids: 1500 selected with 1000 kept gives
    /// true.
    /// </summary>
    private DocumentContext(
        string title,
        bool isActive,
        ViewInfo activeView,
        IReadOnlyList<long> selected,
        int selectedCount)
    {
        Title = title;
        IsActive = isActive;
        ActiveView = activeView;
        SelectedElementIds = selected;
        SelectedCount = selectedCount;
        SelectionTruncated = selected == null ? (bool?)null : selectedCount > selected.Count;
    }

    [JsonPropertyName("title")]
    public string Title { get; }

    /// <summary>
    /// Never makes activeView appear in the JSON even when it is null, whatever the serializer's
    /// default ignore setting.
    /// </summary>
    [JsonPropertyName("activeView")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public ViewInfo ActiveView { get; }

    [JsonPropertyName("selectedElementIds")]
    public IReadOnlyList<long> SelectedElementIds { get; }

    [JsonPropertyName("selectionTruncated")]
    public bool? SelectionTruncated { get; }

    [JsonIgnore]
    public bool IsActive { get; }

    [JsonIgnore]
    public int SelectedCount { get; }

    /// <summary>The selection can be any size; only the first <see cref="ContextReport.MaxSelectedIds"/> ids are kept.</summary>
    public static DocumentContext Create(
        string title,
        bool isActive,
        ViewInfo activeView,
        IReadOnlyCollection<long> selection)
    {
        // An inactive document gets a null id list and a count of 0, which is what makes
        // SelectionTruncated null.
        if (!isActive)
            return new DocumentContext(title, isActive, activeView, null, 0);

        // A null selection counts as empty, so the count is 0 and SelectionTruncated is false
        // rather than null.
        var ids = selection ?? Array.Empty<long>();
        return new DocumentContext(
            title,
            isActive,
            activeView,
            ids.Take(ContextReport.MaxSelectedIds).ToArray(),
            ids.Count);
    }
}

/// <summary>Structured content of <c>lormetra_get_context</c>: the documents and, when one is targeted, its detail.</summary>
internal sealed class ContextSnapshot
{
    [JsonPropertyName("documents")]
    public IReadOnlyList<DocumentInfo> Documents { get; set; } = Array.Empty<DocumentInfo>();

    [JsonPropertyName("document")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public DocumentContext Document { get; set; }
}

internal static class ContextReport
{
    public const int MaxSelectedIds = 1000;

    private const int MaxIdsInText = 20;

    /// <summary>
    /// The text and the structured content are built from the same two inputs, so they describe the
    /// same state.
    /// </summary>
    public static ToolCallResult Build(IReadOnlyList<DocumentInfo> documents, DocumentContext target)
        => ToolCallResult.Structured(Text(documents, target), new ContextSnapshot
        {
            Documents = documents,
            Document = target,
        });

    private static string Text(IReadOnlyList<DocumentInfo> documents, DocumentContext target)
    {
        // With no documents open, the target is not looked at at all.
        if (documents.Count == 0) return "No documents are open in Revit.";
        var text = new StringBuilder();

        if (target == null)
        {
            text.Append("No active document. ");
        }
        else
        {
            text.Append("Document: ").Append(target.Title).Append(target.IsActive ? " (active). " : ". ");

            text.Append("Active view: ");
            text.Append(target.ActiveView == null
                ? "none. "
                : $"{target.ActiveView.Name} ({target.ActiveView.ViewType}, id {target.ActiveView.Id.ToString(CultureInfo.InvariantCulture)}). ");

            AppendSelection(text, target);
        }

        // The list of open documents is always appended last, whether or not there is a target.
        text.Append("Open documents: ").Append(string.Join(", ", documents.Select(d =>
            d.Title + (d.IsActive ? " (active)" : "") + (d.IsFamily ? " (family)" : "")))).Append('.');

        return text.ToString();
    }

    private static void AppendSelection(StringBuilder text, DocumentContext target)
    {
        // Inactive documents carry no id list, so they get an explanation instead of a misleading
        // "0 selected".
        if (!target.IsActive)
        {
            text.Append("Selection is available only for the active document. ");
            return;
        }

        var selected = target.SelectedElementIds;
        text.Append("Selected elements: ").Append(target.SelectedCount.ToString(CultureInfo.InvariantCulture));
        // Only the first 20 ids reach the text; with 25 selected, it shows 20 ids followed by ",
        // ...)".
        if (target.SelectedCount > 0)
            text.Append(" (")
                .Append(string.Join(", ", selected.Take(MaxIdsInText).Select(id =>
                    id.ToString(CultureInfo.InvariantCulture))))
                .Append(target.SelectedCount > MaxIdsInText ? ", ...)" : ")");
        text.Append(". ");

        // GetValueOrDefault reads null as false, though null cannot reach here past the inactive
        // check above.
        if (target.SelectionTruncated.GetValueOrDefault())
            text.Append("Only the first ").Append(MaxSelectedIds.ToString(CultureInfo.InvariantCulture))
                .Append(" ids are returned. ");
    }
}
