using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json.Serialization;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// lormetra_dev_fingerprint: one surface for "what is the state of the model" and "did this call of a tool change it".
    /// </summary>
    /// <remarks>
    /// <para>
    /// The fingerprint half collects a <see cref="Fingerprint"/> of the active view and the model: before a call the
    /// state, after it, a difference. It is development only.
    /// </para>
    /// <para>
    /// The change half watches the document from a save on. A baseline is saved under a label together with its own
    /// watch of the document; comparing takes a new fingerprint and reports what differs and what was seen in between.
    /// The baselines are kept in an ordered table. The watch observes document changes only and changes nothing.
    /// </para>
    /// </remarks>
    internal sealed class LormetraDevFingerprintTool : McpTool<FingerprintArguments>, IDisposable
    {
        /// <summary>
        /// Registered tool name; the exception text at 60 repeats this string, so a rename must
        /// change both.
        /// </summary>
        public const string Name = "lormetra_dev_fingerprint";
        /// <summary>
        /// Number of baselines kept at once; saving one more drops the oldest and disposes it,
        /// which also ends its watch.
        /// </summary>
        public const int Capacity = 4;

        /// <summary>Named baselines saved by <c>save</c>: the oldest one is dropped, and disposed, when a fifth is saved.</summary>
        private readonly BaselineStore<FingerprintBaseline> _baselines = new BaselineStore<FingerprintBaseline>(Capacity);

        public LormetraDevFingerprintTool()
            : base(new ToolDefinition(
                name: Name,
                title: "Fingerprint of the model state",
                description: "Development only. Takes a fingerprint of the active document and its active view through the Revit API: IsModified, active view, selection, temporary isolation, detail level, visual style, category overrides, hidden categories, view template, worksets, links, number of open documents (level 'full' adds the number of elements per category, with a deadline). It reads only and never returns values of parameters. 'save' keeps the fingerprint under a label and watches the document from now on (transactions, changed elements); 'compareTo' takes a new fingerprint and compares it with the saved one, reporting what differs and what was seen in between. Use it around a call to check that the call changed nothing (a read, or a dry run) or that it changed what it claims.",
                inputSchemaJson: "{\"type\":\"object\",\"properties\":"
                    + "{\"level\":{\"type\":\"string\",\"enum\":[\"quick\",\"full\"],\"description\":\"'quick' (default) or 'full' (adds the number of elements per category; slow on big models).\"},"
                    + "\"timeoutSeconds\":{\"type\":\"integer\",\"minimum\":1,\"maximum\":" + FingerprintArguments.MaxTimeoutSeconds + ",\"description\":\"Deadline of level 'full' in seconds. Defaults to " + FingerprintArguments.DefaultTimeoutSeconds + "; when it runs out the fingerprint is marked partial.\"},"
                    + "\"save\":{\"type\":\"string\",\"description\":\"Keep this fingerprint under this label and watch the document from now on.\"},"
                    + "\"compareTo\":{\"type\":\"string\",\"description\":\"Label of a saved fingerprint to compare the new one with.\"},"
                    + "\"forget\":{\"type\":\"boolean\",\"description\":\"With compareTo: drop the saved fingerprint after comparing. Defaults to true.\"},"
                    + "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}}}",
                annotations: new ToolAnnotations(readOnlyHint: true, destructiveHint: false, idempotentHint: false),
                outputSchema: null,
                developmentOnly: true))
        {
        }

        /// <summary>
        /// Parse runs here to reject bad arguments before Execute, and runs again in Execute to get
        /// the plan.
        /// </summary>
        protected override void Validate(FingerprintArguments arguments) => arguments.Parse();

        protected override ToolCallResult Execute(FingerprintArguments arguments, McpToolContext context)
        {
            // The fingerprint reads the Revit document and the active view, so any other context
            // is refused rather than run.
            var revit = context as RevitToolContext
                ?? throw new InvalidOperationException("lormetra_dev_fingerprint runs only inside Revit.");
            var plan = arguments.Parse();
            var document = revit.GetDocument(arguments.Document);

            FingerprintBaseline? baseline = null;
            var compareTo = plan.CompareTo;
            if (compareTo != null)
            {
                // Peek leaves the baseline in the store; it is removed only by the forget step
                // further down.
                baseline = _baselines.Peek(compareTo);
                if (baseline is null)
                {
                    var saved = _baselines.Labels;
                    throw new McpInvalidParamsException(saved.Count == 0
                        ? $"No fingerprint is saved under '{compareTo}' (none is saved: call with 'save' first)."
                        : $"No fingerprint is saved under '{compareTo}'. Saved: {string.Join(", ", saved)}.");
                }
            }
            // Comparing a document fingerprint with one of another document is meaningless: refuse it instead of inventing a diff.
            if (baseline != null && baseline.DocumentTitle != document.Title)
            {
                throw new McpInvalidParamsException($"The fingerprint '{plan.CompareTo}' was taken of '{baseline.DocumentTitle}', not of '{document.Title}'.");
            }

            // Started before the fingerprint so the reported time includes both the collection and
            // the watch around it.
            var clock = Stopwatch.StartNew();
            Fingerprint fingerprint;
            ModelWatchResult watch;
            // This watch records only what happens during the collection itself, which is how a
            // fingerprint that altered the model would show up.
            using (var recorder = new ModelWatch(document))
            {
                fingerprint = StateFingerprint.Collect(revit, document, plan.Level, plan.Deadline);
                // Result is taken inside the using block, while the watch is still alive; after
                // disposal it would no longer be observing.
                watch = recorder.Result();
            }

            var result = new FingerprintResult(fingerprint, watch, clock.ElapsedMilliseconds);
            var warnings = new List<string>();
            if (fingerprint.Partial)
            {
                warnings.Add($"The full level did not finish in {plan.Deadline.TotalSeconds:0} s: the counts are left out. Raise timeoutSeconds, or use 'quick'.");
            }

            if (baseline != null)
            {
                result.ComparedTo = plan.CompareTo;
                // The baseline's own watch covers everything since the save, so the diff can
                // report changes between the two fingerprints as well as the differing state.
                result.Difference = FingerprintDiff.Compare(baseline.Fingerprint, fingerprint, baseline.Watch.Result());
            }
            // Forget defaults to true, so a plain compareTo consumes its baseline; the dispose
            // stops that baseline's watch.
            if (plan.Forget && plan.CompareTo != null)
            {
                _baselines.Take(plan.CompareTo)?.Dispose();
            }

            // Saved after the comparison, so 'compareTo' cannot name its own new label.
            if (plan.Save is { } label)
            {
                // Put returns whatever it pushed out, whether the oldest entry past capacity or a
                // previous baseline under the same label, and each one is disposed to stop its
                // watch.
                foreach (var dropped in _baselines.Put(label, new FingerprintBaseline(document.Title, fingerprint, new ModelWatch(document))))
                {
                    dropped.Dispose();
                }
                result.Saved = label;
            }

            result.Warnings = warnings.Count > 0 ? warnings : null;
            return ToolCallResult.Structured(result.Summary(), result);
        }

        public void Dispose()
        {
            // Clear hands back every remaining baseline so each watch is disposed when the tool is
            // disposed.
            foreach (var baseline in _baselines.Clear()) baseline.Dispose();
        }
    }
}
