/*
 * Runs the whyhidden_apply_fix MCP tool. It checks that fixKind names a FixKind member and
 * resolves the document and view. It then runs one change, named by UndoName, that diagnoses the
 * element, applies the matching fix through FixService and diagnoses it again. With dryRun the
 * change is rolled back, so the before and after diagnoses show what the fix would do without
 * keeping it. Warnings from the change report and from the diagnoses are merged into the result,
 * and a text summary is built from the outcome. Only the outcomes WouldApply and Applied return a
 * structured result; every other outcome returns an error with just the summary.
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
    /// <summary>
    /// <c>whyhidden_apply_fix</c>: applies a fix that <c>whyhidden_diagnose</c> offered to one element on one view. The element
    /// is diagnosed again inside the change, and the fix itself is applied by <see cref="FixService"/>.
    /// </summary>
    internal sealed class ApplyFixTool : McpTool<ApplyFixArguments>
    {
        /// <summary>
        /// Used as the name of the change and quoted in the tool description, the applied message
        /// and the summary, so the Undo step the user sees has the name the text promises.
        /// </summary>
        private const string UndoName = "Why Hidden — Fix";

        /// <summary>
        /// The dryRun default of true is only advertised to the client here; the value actually
        /// used is arguments.DryRun. The fixKind enum list is written by hand, while Validate
        /// accepts any member name of FixKind.
        /// </summary>
        private const string InputSchema =
            "{\"type\":\"object\",\"properties\":{" +
            "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}," +
            "\"dryRun\":{\"type\":\"boolean\",\"default\":true,\"description\":\"true (default): the change runs and is rolled back, the model stays as it was, and the result reports what would change. false: apply the change; set dryRun=false only after the user has seen the dry-run report.\"}," +
            "\"elementId\":{\"type\":\"integer\",\"description\":\"Id of the element to fix, as diagnosed by whyhidden_diagnose.\"}," +
            "\"viewId\":{\"type\":\"integer\",\"description\":\"View to fix the element on. Defaults to the active view of the document.\"}," +
            "\"fixKind\":{\"type\":\"string\",\"enum\":[\"UnhideElement\",\"ResetOverrideGraphics\",\"ResetTemporaryHide\"],\"description\":\"fixKind of a reason returned by whyhidden_diagnose for this element and view.\"}}," +
            "\"required\":[\"elementId\",\"fixKind\"]}";

        /// <summary>
        /// Wrapped so that both diagnoses, before and after the fix, are taken as if Reveal Hidden
        /// Elements were off.
        /// </summary>
        private readonly RevealAwareDiagnosis _diagnosis;
        private readonly FixService _fix;

        public ApplyFixTool(DiagnosticService diagnosis, FixService fix)
            : base(new ToolDefinition(
                "whyhidden_apply_fix",
                "Fix element visibility",
                "Applies an automatic fix offered by whyhidden_diagnose (the fixKind of a reason) to one element on one view. " +
                "Changes the model. Call without dryRun first: the change runs and is rolled back, and you get a report of what " +
                "would change. Show the report to the user, then call again with dryRun=false to apply. The element is diagnosed " +
                "again before the fix, so use a fixKind from a recent whyhidden_diagnose. An applied fix is one Undo step '" + UndoName +
                "': the user can undo it with Ctrl+Z.",
                InputSchema,
                new ToolAnnotations(
                    ReadOnlyHint: false,
                    DestructiveHint: true,
                    OpenWorldHint: false)))
        {
            _diagnosis = new RevealAwareDiagnosis(diagnosis);
            _fix = fix;
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings, which parse even when no member has that
        /// value; Enum.IsDefined rejects those, so only a case-exact member name or a defined
        /// number passes. The error message lists all member names of FixKind.
        /// </summary>
        protected override void Validate(ApplyFixArguments arguments)
        {
            if (!Enum.TryParse(arguments.FixKind, ignoreCase: false, out FixKind kind) || !Enum.IsDefined(typeof(FixKind), kind))
            {
                throw new McpInvalidParamsException(
                    "fixKind must be one of: " + string.Join(", ", Enum.GetNames(typeof(FixKind))) + ".");
            }
        }

        protected override ToolCallResult Execute(ApplyFixArguments arguments, McpToolContext context)
        {
            Document document = ((RevitToolContext)context).GetDocument(arguments.Document);

            ElementId viewId;
            // An explicit viewId wins over the active view; with neither, the call ends here with
            // an error before any change is started.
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

            // Same case-sensitive parse as in Validate, so a name that passed there gives the same
            // member here.
            var kind = (FixKind)Enum.Parse(typeof(FixKind), arguments.FixKind);
            var elementId = RevitIds.ToElementId(arguments.ElementId);
            // Collects what happens during the change; after Run returns, its messages are added
            // to the result warning.
            var change = new ChangeReport();
            // All diagnosing and fixing happens inside this change, which is kept as one Undo step
            // or rolled back according to dryRun; the ApplyFixResult built by the delegate is
            // returned either way.
            ApplyFixResult result = RevitChange.Run(document, UndoName, arguments.DryRun, () => Run(
                document, elementId, viewId, kind, arguments.DryRun), change);

            result.Document = document.Title;
            // Read after the change has ended; if the id does not name a View, the name stays null
            // and Summary shows the bare id.
            result.ViewName = document.GetElement(viewId) is View view ? view.Name : null;
            IReadOnlyList<string> changeWarnings = change.ToMessages();
            if (changeWarnings.Count > 0)
            {
                // A non-empty existing warning comes first, then each change message, all joined
                // by spaces: warning A with messages B and C gives "A B C", and a null warning
                // gives "B C".
                result.Warning = string.Join(" ", new[] { result.Warning }.Where(w => !string.IsNullOrEmpty(w)).Concat(changeWarnings));
            }
            // Every other outcome (a diagnosis status such as ElementNotFound, NotApplicable, or a
            // failed fix status) becomes an error result without the structured payload.
            bool success = result.Outcome is "WouldApply" or "Applied";
            var summary = Summary(result);
            return success
                ? ToolCallResult.Structured(summary, result)
                : ToolCallResult.Error(summary);
        }

        /// <summary>
        /// Runs inside the change and fills the result step by step; each early return leaves After
        /// null and sets Outcome to a name other than WouldApply or Applied.
        /// </summary>
        private ApplyFixResult Run(
            Document document,
            ElementId elementId,
            ElementId viewId,
            FixKind kind,
            bool dryRun)
        {
            var result = new ApplyFixResult
            {
                ElementId = RevitIds.ToLong(elementId),
                ViewId = RevitIds.ToLong(viewId),
                FixKind = kind.ToString(),
                DryRun = dryRun,
                Affects = Affects(kind),
            };

            // One element on one view is passed, and the first diagnosis is taken as that
            // element's; Before, RevealHiddenElements and Warning all come from this first
            // diagnosis.
            RevealAwareResult diagnosed = _diagnosis.Diagnose(document, new[] { elementId }, viewId);
            VisibilityDiagnosis diagnosis = diagnosed.Diagnoses[0];
            result.Before = DiagnosisItem.From(diagnosis);
            result.RevealHiddenElements = diagnosed.RevealHiddenElements;
            result.Warning = diagnosed.Warning;

            // These statuses leave nothing to fix; the status name becomes the outcome, and
            // UnsupportedView falls to the default message arm.
            if (diagnosis.Status is DiagnosisStatus.ElementNotFound or DiagnosisStatus.ViewNotFound
                or DiagnosisStatus.UnsupportedView)
            {
                result.Outcome = diagnosis.Status.ToString();
                result.Message = diagnosis.Status switch
                {
                    DiagnosisStatus.ElementNotFound => "The element was not found in the document.",
                    DiagnosisStatus.ViewNotFound => "The view was not found in the document.",
                    _ => "This view type has no element visibility (schedule, sheet, report).",
                };
                return result;
            }

            // Only the first reason offering the requested kind is used. reason?.Fix is null
            // exactly when no reason matched, and passing this check makes reason.Fix non-null for
            // the call below.
            HiddenReasonResult? reason = diagnosis.Reasons.FirstOrDefault(r => r.Fix?.Kind == kind);
            if (reason?.Fix is null)
            {
                // Lists each offered kind once for the message: reasons with fixes UnhideElement,
                // UnhideElement and ResetTemporaryHide give "UnhideElement, ResetTemporaryHide".
                string[] available = diagnosis.Reasons
                    .Where(r => r.Fix is not null)
                    .Select(r => r.Fix!.Kind.ToString())
                    .Distinct()
                    .ToArray();
                result.Outcome = "NotApplicable";
                result.Message =
                    $"No hiding reason of this element on this view offers {kind}. " +
                    $"Status: {diagnosis.Status}; " +
                    (available.Length > 0
                        ? $"available fixes: {string.Join(", ", available)}."
                        : "no automatic fix is available.") +
                    " Call whyhidden_diagnose to see the reasons.";
                return result;
            }

            // The fix always really runs: the rollback of a dry run is done by the surrounding
            // change, so the after-diagnosis sees its effect. Messages are in English, like the tool.
            VisibilityFixResult applied = _fix.Apply(document, elementId, viewId, reason.Fix, useRussian: false);
            // A failed fix reports its status name as the outcome, and its error message, or the
            // status name when there is none, as the message.
            if (!applied.Succeeded)
            {
                result.Outcome = applied.Status.ToString();
                result.Message = applied.ErrorMessage ?? applied.Status.ToString();
                return result;
            }

            // The second diagnosis goes through the same Reveal Hidden Elements handling as the
            // first.
            RevealAwareResult after = _diagnosis.Diagnose(document, new[] { elementId }, viewId);
            result.After = DiagnosisItem.From(after.Diagnoses[0]);
            // The warning from the first diagnosis is kept; the one from this diagnosis is used
            // only when the first had none.
            result.Warning ??= after.Warning;
            result.Outcome = dryRun ? "WouldApply" : "Applied";
            result.Message = dryRun
                ? "Dry run: the fix was applied and rolled back; nothing changed."
                : $"The fix was applied as one Undo step '{UndoName}'.";
            return result;
        }

        /// <summary>
        /// Describes the reach of each fix and ends up in both the result and the summary; a kind
        /// without its own arm gets its member name.
        /// </summary>
        private static string Affects(FixKind kind) => kind switch
        {
            FixKind.UnhideElement => "Unhides this element on this view (reverts Hide in View for the element).",
            FixKind.ResetOverrideGraphics =>
                "Clears the invisible line pattern overrides of this element on this view; its other graphic overrides stay.",
            FixKind.ResetTemporaryHide =>
                "Turns off Temporary Hide/Isolate on the whole view: every temporarily hidden element on this view reappears.",
            _ => kind.ToString(),
        };

        /// <summary>
        /// Ids are formatted with the invariant culture, so they print without culture-specific
        /// separators. The view is shown by name and id when the name is known: name "Level 1" and
        /// id 311 give "view 'Level 1' (311)", otherwise "view 311".
        /// </summary>
        private static string Summary(ApplyFixResult result)
        {
            var text = new StringBuilder();
            string view = result.ViewName is null
                ? $"view {result.ViewId.ToString(System.Globalization.CultureInfo.InvariantCulture)}"
                : $"view '{result.ViewName}' ({result.ViewId.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
            string element = $"element {result.ElementId.ToString(System.Globalization.CultureInfo.InvariantCulture)} on {view}";

            // WouldApply and Applied compare the status before with the status after; any other
            // outcome shows its outcome name and Message instead.
            switch (result.Outcome)
            {
                case "WouldApply":
                    text.Append("Dry run, nothing changed. ").Append(result.FixKind).Append(" for ").Append(element).Append(": ").Append(result.Affects).Append(" Status now: ")
                        .Append(result.Before?.Status).Append("; after the fix it would be: ").Append(result.After?.Status).Append('.');
                    AppendRemaining(text, result.After, "would remain");
                    text.Append(" To apply, show this to the user and call whyhidden_apply_fix again with dryRun=false.");
                    break;
                case "Applied":
                    text.Append("Applied ").Append(result.FixKind).Append(" to ").Append(element).Append(" as one Undo step '")
                        .Append(UndoName).Append("' (Ctrl+Z undoes it). ").Append(result.Affects).Append(" Status before: ")
                        .Append(result.Before?.Status).Append("; now: ").Append(result.After?.Status).Append('.');
                    AppendRemaining(text, result.After, "remain");
                    break;
                default:
                    text.Append(result.FixKind).Append(" was not applied to ").Append(element).Append(" (")
                        .Append(result.Outcome).Append("): ").Append(result.Message);
                    break;
            }

            // The merged warning, when there is one, always goes last.
            if (result.Warning is not null)
            {
                text.Append(' ').Append(result.Warning);
            }

            return text.ToString();
        }

        /// <summary>
        /// Lists the titles of reasons still present after the fix, leaving out those whose Reason
        /// is ViewTemplate; a null After or no remaining reasons appends nothing. Titles A and B
        /// with verb "remain" give " Other reasons remain: A; B."
        /// </summary>
        private static void AppendRemaining(StringBuilder text, DiagnosisItem? after, string verb)
        {
            string[] remaining = (after?.Reasons ?? Array.Empty<ReasonItem>())
                .Where(r => r.Reason != "ViewTemplate")
                .Select(r => r.Title)
                .ToArray();
            if (remaining.Length > 0)
            {
                text.Append(" Other reasons ").Append(verb).Append(": ").Append(string.Join("; ", remaining)).Append('.');
            }
        }
    }
}
