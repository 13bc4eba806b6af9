/*
 * Implements the whyhidden_diagnose MCP tool plus the JSON shapes and RevealAwareDiagnosis that
 * whyhidden_apply_fix also uses. A call must hold 1 to MaxElements ids. The document and view are
 * resolved, the ids are diagnosed on that one view through RevealAwareDiagnosis, and each
 * diagnosis is mapped to a DiagnosisItem with its ReasonItems. The result is returned both as a
 * structured object and as a text summary. Of these parts only RevealAwareDiagnosis touches the
 * model: in Reveal Hidden Elements mode it turns the mode off inside a rolled-back change,
 * diagnoses there, then checks that the mode came back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using Autodesk.Revit.DB;
using HiddenReasons;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Revit;
using Lormetra.Mcp.Tools;
using Lormetra.WhyHidden.Models;

namespace Lormetra.WhyHidden.Mcp
{
    internal sealed class DiagnoseVisibilityArguments : McpDocumentArguments
    {
        [JsonPropertyName("viewId")]
        public long? ViewId { get; set; }

        /// <summary>
        /// JsonRequired makes a missing elementIds property a deserialization error; the empty
        /// default only covers objects built in code, and an empty array sent by the client is
        /// caught by Validate.
        /// </summary>
        [JsonRequired]
        [JsonPropertyName("elementIds")]
        public long[] ElementIds { get; set; } = [];
    }

    /// <summary>
    /// Structured payload of whyhidden_diagnose; results keep the order of the diagnoses, and
    /// warning is the one from RevealAwareDiagnosis.
    /// </summary>
    internal sealed class DiagnoseVisibilityResult
    {
        [JsonPropertyName("document")]
        public string Document { get; set; } = string.Empty;

        [JsonPropertyName("results")]
        public IReadOnlyList<DiagnosisItem> Results { get; set; } = [];

        [JsonPropertyName("revealHiddenElements")]
        public bool RevealHiddenElements { get; set; }

        [JsonPropertyName("warning")]
        public string? Warning { get; set; }
    }

    /// <summary>
    /// JSON form of one diagnosis; whyhidden_apply_fix uses it for its before and after states, and
    /// Status is the name of the DiagnosisStatus member.
    /// </summary>
    internal sealed class DiagnosisItem
    {
        [JsonPropertyName("elementId")]
        public long ElementId { get; set; }

        [JsonPropertyName("viewId")]
        public long ViewId { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; } = string.Empty;

        [JsonPropertyName("reasons")]
        public IReadOnlyList<ReasonItem> Reasons { get; set; } = [];

        public static DiagnosisItem From(VisibilityDiagnosis diagnosis) =>
            new()
            {
                ElementId = RevitIds.ToLong(diagnosis.ElementId),
                ViewId = RevitIds.ToLong(diagnosis.ViewId),
                Status = diagnosis.Status.ToString(),
                Reasons = diagnosis.Reasons.Select(ReasonItem.From).ToArray(),
            };
    }

    /// <summary>
    /// JSON form of one hiding reason; Reason holds the enum member name, which whyhidden_apply_fix
    /// compares with "ViewTemplate" when listing remaining reasons.
    /// </summary>
    internal sealed class ReasonItem
    {
        [JsonPropertyName("reason")]
        public string Reason { get; set; } = string.Empty;

        [JsonPropertyName("title")]
        public string Title { get; set; } = string.Empty;

        [JsonPropertyName("description")]
        public string Description { get; set; } = string.Empty;

        [JsonPropertyName("detail")]
        public string? Detail { get; set; }

        // "fixKind" is always written, also when it is null, whatever the serializer's default for nulls is.
        [JsonPropertyName("fixKind")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public string? FixKind { get; set; }

        /// <summary>
        /// FixKind is the fix kind's member name, or null when the reason offers no fix; that name
        /// is what whyhidden_apply_fix accepts as fixKind.
        /// </summary>
        public static ReasonItem From(HiddenReasonResult reason) =>
            new()
            {
                Reason = reason.Reason.ToString(),
                Title = reason.Title,
                Description = reason.Description,
                Detail = reason.Detail,
                FixKind = reason.Fix?.Kind.ToString(),
            };
    }

    /// <summary>
    /// <c>whyhidden_diagnose</c>: explains why elements are hidden on one view and which automatic fixes exist.
    /// </summary>
    internal sealed class DiagnoseVisibilityTool : McpTool<DiagnoseVisibilityArguments>
    {
        /// <summary>
        /// Checked by Validate; the schema's maxItems of 50 is a separate literal.
        /// </summary>
        public const int MaxElements = 50;

        private const string InputSchema =
            "{\"type\":\"object\",\"properties\":{" +
            "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}," +
            "\"elementIds\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"minItems\":1,\"maxItems\":50,\"description\":\"Ids of the elements to check, for example the selection from lormetra_get_context.\"}," +
            "\"viewId\":{\"type\":\"integer\",\"description\":\"View to check. Defaults to the active view of the document.\"}}," +
            "\"required\":[\"elementIds\"]}";

        private readonly RevealAwareDiagnosis _diagnosis;

        public DiagnoseVisibilityTool(DiagnosticService diagnosis)
            : base(new ToolDefinition(
                "whyhidden_diagnose",
                "Diagnose element visibility",
                "Explains why elements are hidden on a Revit view and which automatic fixes are available. " +
                "Checks hide in view, categories, view filters, view range, section box, phases, design options, worksets, " +
                "view discipline, crop region, detail level, graphic overrides, temporary hide, links and view templates. " +
                "Works in Reveal Hidden Elements mode too, where the user can select a hidden element. Read-only.",
                InputSchema,
                new ToolAnnotations(
                    ReadOnlyHint: true,
                    DestructiveHint: false,
                    OpenWorldHint: true)))
        {
            _diagnosis = new RevealAwareDiagnosis(diagnosis);
        }

        /// <summary>
        /// An empty array and one with 51 or more ids are both rejected before any document work;
        /// duplicate ids are not checked here.
        /// </summary>
        protected override void Validate(DiagnoseVisibilityArguments arguments)
        {
            int count = arguments.ElementIds.Length;
            if (count < 1 || count > MaxElements)
            {
                throw new McpInvalidParamsException(
                    $"elementIds must contain from 1 to {MaxElements} ids.");
            }
        }

        protected override ToolCallResult Execute(DiagnoseVisibilityArguments arguments, McpToolContext context)
        {
            Document document = ((RevitToolContext)context).GetDocument(arguments.Document);

            // Same order as in the apply tool: explicit viewId, then the active view, else an
            // error.
            ElementId viewId;
            if (arguments.ViewId is { } requestedViewId)
            {
                viewId = RevitIds.ToElementId(requestedViewId);
            }
            else if (document.ActiveView is { } activeView)
            {
                viewId = activeView.Id;
            }
            else
            {
                return ToolCallResult.Error(
                    $"Document '{document.Title}' has no active view. Pass viewId.");
            }

            var elementIds = arguments.ElementIds.Select(RevitIds.ToElementId).ToArray();
            // All ids go into one diagnosis call on the single view, so the Reveal Hidden Elements
            // probe runs at most once per call.
            RevealAwareResult diagnosed = _diagnosis.Diagnose(document, elementIds, viewId);
            IReadOnlyList<DiagnosisItem> results = diagnosed.Diagnoses.Select(DiagnosisItem.From).ToArray();
            return ToolCallResult.Structured(
                Summary(results, diagnosed),
                new DiagnoseVisibilityResult
                {
                    Document = document.Title,
                    Results = results,
                    RevealHiddenElements = diagnosed.RevealHiddenElements,
                    Warning = diagnosed.Warning,
                });
        }

        /// <summary>
        /// A warning replaces the reveal-mode note rather than adding to it. Each item then gets
        /// one line, such as "Element 123 on view 311: " followed by the status, then each reason
        /// as title, detail in parentheses when non-empty, description and any fix kind.
        /// </summary>
        private static string Summary(IReadOnlyList<DiagnosisItem> items, RevealAwareResult diagnosed)
        {
            var text = new StringBuilder();
            if (diagnosed.Warning is not null)
            {
                text.Append(diagnosed.Warning).Append('\n');
            }
            else if (diagnosed.RevealHiddenElements)
            {
                text.Append(
                    "The view is in Reveal Hidden Elements mode; visibility was checked as if the mode were off.\n");
            }

            // Tracks the first item so items are separated by newlines with none after the last.
            bool first = true;
            foreach (DiagnosisItem item in items)
            {
                if (!first)
                {
                    text.Append('\n');
                }

                first = false;
                text.Append("Element ").Append(item.ElementId.ToString(System.Globalization.CultureInfo.InvariantCulture))
                    .Append(" on view ").Append(item.ViewId.ToString(System.Globalization.CultureInfo.InvariantCulture))
                    .Append(": ").Append(item.Status).Append('.');
                foreach (ReasonItem reason in item.Reasons)
                {
                    text.Append(' ').Append(reason.Title);
                    if (!string.IsNullOrEmpty(reason.Detail))
                    {
                        text.Append(" (").Append(reason.Detail).Append(')');
                    }

                    text.Append(": ").Append(reason.Description);
                    if (reason.FixKind is not null)
                    {
                        text.Append(" Fix available: ").Append(reason.FixKind).Append('.');
                    }
                }
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// Diagnoses elements as if Reveal Hidden Elements were off. When the view is in that mode, the mode is turned off
    /// inside a change that is rolled back, the elements are diagnosed there, and the mode is turned on again if it
    /// was lost. When the mode cannot be turned off, the result carries a warning that it may be wrong.
    /// </summary>
    internal sealed class RevealAwareDiagnosis
    {
        /// <summary>
        /// Names both the surrounding dry-run change and the transaction that turns the mode off.
        /// </summary>
        private const string ProbeName = "Why Hidden — check without Reveal Hidden Elements";

        private readonly DiagnosticService _diagnosis;

        public RevealAwareDiagnosis(DiagnosticService diagnosis)
        {
            _diagnosis = diagnosis;
        }

        /// <summary>
        /// A view id that is not a View, or a view not in Reveal Hidden Elements mode, is diagnosed
        /// as is with no warning. A read-only document is diagnosed as is with the Unreliable
        /// warning. Otherwise the probe runs; if it throws one of the caught types, the as-is
        /// diagnosis carries Unreliable plus the exception message.
        /// </summary>
        public RevealAwareResult Diagnose(Document doc, IReadOnlyList<ElementId> elementIds, ElementId viewId)
        {
            IReadOnlyList<VisibilityDiagnosis> diagnoses;
            if (doc.GetElement(viewId) is not View view || !IsRevealHidden(view))
            {
                return new RevealAwareResult(DiagnoseAsIs(doc, elementIds, viewId), revealHiddenElements: false, warning: null);
            }

            // A read-only document cannot take the transaction the probe needs, so the probe is
            // not attempted.
            if (doc.IsReadOnly)
            {
                return new RevealAwareResult(DiagnoseAsIs(doc, elementIds, viewId), revealHiddenElements: true, Unreliable);
            }

            try
            {
                // The mode is turned off in a committed transaction inside a change run with
                // dryRun true, and the elements are diagnosed with the mode off. The surrounding
                // change is then rolled back; the mode may not return with that rollback, which
                // RestoreModeIfLost handles.
                diagnoses = RevitChange.Run(doc, ProbeName, dryRun: true, () =>
                {
                    using (var transaction = new Transaction(doc, ProbeName))
                    {
                        transaction.Start();
                        view.DisableTemporaryViewMode(TemporaryViewMode.RevealHiddenElements);
                        transaction.Commit();
                    }

                    return DiagnoseAsIs(doc, elementIds, viewId);
                });
            }
            catch (Exception ex) when (ex is Autodesk.Revit.Exceptions.ApplicationException or InvalidOperationException)
            {
                return new RevealAwareResult(DiagnoseAsIs(doc, elementIds, viewId), revealHiddenElements: true,
                    Unreliable + " (" + ex.Message + ")");
            }

            // The diagnoses come from inside the rolled-back change; the warning stays null unless
            // the mode could not be confirmed back on.
            return new RevealAwareResult(diagnoses, revealHiddenElements: true, RestoreModeIfLost(view));
        }

        private static bool IsRevealHidden(View view) => view.IsInTemporaryViewMode(TemporaryViewMode.RevealHiddenElements);

        /// <summary>
        /// Diagnoses on the one view given, with no reveal handling; every path of Diagnose ends in
        /// this call.
        /// </summary>
        private IReadOnlyList<VisibilityDiagnosis> DiagnoseAsIs(Document doc, IReadOnlyList<ElementId> elementIds, ElementId viewId)
            => _diagnosis.DiagnoseAll(doc, elementIds, new[] { viewId }, false);

        // The mode is checked after the rolled-back probe rather than assumed to be back: losing it quietly would
        // change the user's view.
        private static string? RestoreModeIfLost(View view)
        {
            // Already back after the rollback: nothing to restore and no warning.
            if (IsRevealHidden(view))
            {
                return null;
            }

            try
            {
                // Runs after the probe's change has ended, so it is not rolled back with it.
                view.EnableRevealHiddenMode();
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex)
            {
                return "Reveal Hidden Elements mode was turned off during the check and could not be turned on again (" +
                       ex.Message + "). Tell the user to turn it on again if they need it.";
            }

            // Checked again because the call returning without an exception is not taken as proof
            // that the mode is on.
            return IsRevealHidden(view)
                ? null
                : "Reveal Hidden Elements mode was turned off during the check. Tell the user to turn it on again if they need it.";
        }

        /// <summary>
        /// Shared by the read-only path and the failed-probe path, which appends the exception
        /// message in parentheses.
        /// </summary>
        private const string Unreliable =
            "The view is in Reveal Hidden Elements mode, where hidden elements look visible, and the mode could not " +
            "be turned off for the check, so this result may be wrong. Ask the user to turn off Reveal Hidden Elements " +
            "and call again with the same elementIds.";
    }

    /// <summary>
    /// Immutable carrier of the diagnoses, whether the view was in Reveal Hidden Elements mode, and
    /// any warning for the caller.
    /// </summary>
    internal sealed class RevealAwareResult
    {
        public RevealAwareResult(IReadOnlyList<VisibilityDiagnosis> diagnoses, bool revealHiddenElements, string? warning)
        {
            Diagnoses = diagnoses;
            RevealHiddenElements = revealHiddenElements;
            Warning = warning;
        }

        public IReadOnlyList<VisibilityDiagnosis> Diagnoses { get; }

        public bool RevealHiddenElements { get; }

        public string? Warning { get; }
    }
}
