/*
 * Describes the document a context request is about, and every open document, in two forms built
 * by one call. DocumentContext.Create is the only way to build a target. An inactive document gets
 * no selection. The active document keeps at most MaxSelectedIds ids, with the full count beside
 * them. ContextReport.Build passes the same documents and target both to Text, which writes the
 * prose for the model, and to a ContextSnapshot sent as structured content.
 */
using System.Globalization;
using System.Text;
using System.Text.Json.Serialization;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>
/// The document the context answer describes, with its active view and, for the active document,
/// its selection.
/// </summary>
internal sealed class DocumentContext
{
    private DocumentContext(
        string title, bool isActive, ViewInfo activeView,
        IReadOnlyList<long> selected, int selectedCount)
    {
        Title = title;
        IsActive = isActive;
        ActiveView = activeView;
        SelectedElementIds = selected;
        SelectedCount = selectedCount;
        // Truncation is null exactly when no selection was taken; with 1500 selected ids, 1000 are
        // kept and it is true.
        SelectionTruncated = selected is null ? null : selectedCount > selected.Count;
    }

    public static DocumentContext Create(
        string title, bool isActive, ViewInfo? activeView, IReadOnlyCollection<long>? selection)
    {
        // Selection is read only for the active document, so an inactive target carries null ids
        // and a count of 0 whatever selection is passed.
        if (!isActive)
        {
            return new DocumentContext(title, isActive, activeView, selected: null, selectedCount: 0);
        }

        // A null selection on the active document counts as empty: count 0, an empty array,
        // truncation false.
        var ids = selection ?? Array.Empty<long>();
        return new DocumentContext(
            title, isActive, activeView,
            ids.Take(ContextReport.MaxSelectedIds).ToArray(), ids.Count);
    }

    [JsonPropertyName("title")]
    public string Title { get; }
    [JsonIgnore]
    public bool IsActive { get; }
    /// <summary>
    /// Written even when null, so a document without an active view shows an explicit null rather
    /// than a missing key.
    /// </summary>
    [JsonPropertyName("activeView")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public ViewInfo? ActiveView { get; }
    [JsonPropertyName("selectedElementIds")]
    public IReadOnlyList<long>? SelectedElementIds { get; }
    [JsonPropertyName("selectionTruncated")]
    public bool? SelectionTruncated { get; }
    [JsonIgnore]
    public int SelectedCount { get; }
}

internal sealed class ContextSnapshot
{
    [JsonPropertyName("document")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public DocumentContext? Document { get; set; }

    /// <summary>Every open document and family, active or not.</summary>
    [JsonPropertyName("documents")]
    public IReadOnlyList<DocumentInfo> Documents { get; set; } = Array.Empty<DocumentInfo>();
}

/// <summary>
/// The answer to <c>lormetra_get_context</c>: as text for the model, as structured content for
/// anything that reads the result mechanically.
/// </summary>
internal static class ContextReport
{
    /// <summary>
    /// Cap on ids in the structured answer; MaxIdsInText separately limits what the prose lists.
    /// </summary>
    public const int MaxSelectedIds = 1000;
    private const int MaxIdsInText = 20;

    public static ToolCallResult Build(
        IReadOnlyList<DocumentInfo> documents, DocumentContext? target) =>
        ToolCallResult.Structured(Text(documents, target), new ContextSnapshot
        {
            Documents = documents,
            Document = target,
        });

    private static string Text(IReadOnlyList<DocumentInfo> documents, DocumentContext? target)
    {
        // With nothing open the prose stops here, while Build still sends the empty list and the
        // target as structured content.
        if (documents.Count == 0)
        {
            return "No documents are open in Revit.";
        }

        var text = new StringBuilder();
        if (target is null)
        {
            text.Append("No active document. ");
        }
        else
        {
            text.Append("Document: ").Append(target.Title)
                .Append(target.IsActive ? " (active). " : ". ");
            text.Append("Active view: ");
            text.Append(target.ActiveView is null
                ? "none. "
                : $"{target.ActiveView.Name} ({target.ActiveView.ViewType}, id {target.ActiveView.Id.ToString(CultureInfo.InvariantCulture)}). ");
            AppendSelection(text, target);
        }

        text.Append("Open documents: ")
            .Append(string.Join(", ", documents.Select(d =>
                d.Title + (d.IsActive ? " (active)" : "") + (d.IsFamily ? " (family)" : ""))))
            .Append('.');
        return text.ToString();
    }

    private static void AppendSelection(StringBuilder text, DocumentContext target)
    {
        if (!target.IsActive)
        {
            text.Append("Selection is available only for the active document. ");
            return;
        }

        // Not null here: Create gives every active target an array, and inactive ones returned
        // above.
        var ids = target.SelectedElementIds!;
        text.Append("Selected elements: ").Append(target.SelectedCount.ToString(CultureInfo.InvariantCulture));
        if (target.SelectedCount > 0)
        {
            // The prose lists at most 20 ids: with 25 selected it shows the first 20 and ends with
            // ", ...)".
            text.Append(" (")
                .Append(string.Join(", ", ids.Take(MaxIdsInText)
                    .Select(id => id.ToString(CultureInfo.InvariantCulture))))
                .Append(target.SelectedCount > MaxIdsInText ? ", ...)" : ")");
        }

        text.Append(". ");
        // Only when more than 1000 were selected does the prose say the structured list is cut.
        if (target.SelectionTruncated == true)
        {
            text.Append("Only the first ")
                .Append(MaxSelectedIds.ToString(CultureInfo.InvariantCulture))
                .Append(" ids are returned. ");
        }
    }
}
