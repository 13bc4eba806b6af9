/*
 * Defines the development-only Revit tools: a fingerprint tool that snapshots a document's state
 * and compares it with labelled snapshots kept in a bounded store, plus tools that open, create
 * and save test models in the self-test folder. For a fingerprint, Execute resolves the document
 * and looks up the baseline to compare with. It then collects a new fingerprint inside a
 * ModelWatch and diffs it against the baseline, using what that baseline's own watch saw since it
 * was saved. Finally it can forget the old label and save the new fingerprint with a fresh watch.
 * Each stored baseline owns a watch and is disposed when it is forgotten or displaced, or when the
 * tool is disposed. The model tools accept only paths in the self-test folder, and the open and
 * save tools turn Revit application errors into error results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Testing;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// <c>lormetra_dev_fingerprint</c> — the before/after check. Takes a fingerprint of the active
    /// document (and its view) through the Revit API, and can keep it to compare with the next one:
    /// did a call really change nothing, or really change what it claimed?
    /// </summary>
    /// <remarks>
    /// 'save' replaces a label that already exists; 'forget' drops a label once it has been compared.
    /// </remarks>
    internal sealed class LormetraDevFingerprintTool : McpTool<FingerprintArguments>, IDisposable
    {
        public const string Name = "lormetra_dev_fingerprint";

        /// <summary>
        /// Upper bound handed to the baseline store; any baselines that Put returns as displaced
        /// are disposed in Execute.
        /// </summary>
        public const int Capacity = 4;

        /// <summary>
        /// Labelled baselines that outlive a single call, so a later compareTo can find a
        /// fingerprint saved by an earlier call; each entry owns a live ModelWatch and must be
        /// disposed once it leaves the store.
        /// </summary>
        private readonly BaselineStore<FingerprintBaseline> _baselines = new BaselineStore<FingerprintBaseline>(Capacity);

        /// <summary>
        /// The schema bounds timeoutSeconds to 1–60 with 10 as the stated default; hasSideEffects
        /// is true while readOnlyHint is true because the model is only read, but 'save' keeps a
        /// baseline and its watch alive between calls.
        /// </summary>
        public LormetraDevFingerprintTool()
            : base(
                new ToolDefinition(
                    name: Name,
                    title: "Fingerprint of the model state",
                    description:
                        "Development only. Takes a fingerprint of the active document and its active view through the "
                        + "Revit API: IsModified, active view, selection, temporary isolation, detail level, visual style, "
                        + "category overrides, hidden categories, view template, worksets, links, number of open documents "
                        + "(level 'full' adds the number of elements per category, with a deadline). It reads only and never "
                        + "returns values of parameters. "
                        + "'save' keeps the fingerprint under a label and watches the document from now on (transactions, "
                        + "changed elements); 'compareTo' takes a new fingerprint and compares it with the saved one, "
                        + "reporting what differs and what was seen in between. Use it around a call to check that the call "
                        + "changed nothing (a read, or a dry run) or that it changed what it claims.",
                    inputSchemaJson:
                        "{\"type\":\"object\",\"properties\":{" +
                        "\"level\":{\"type\":\"string\",\"enum\":[\"quick\",\"full\"],\"description\":\"'quick' (default) or 'full' (adds the number of elements per category; slow on big models).\"}," +
                        "\"timeoutSeconds\":{\"type\":\"integer\",\"minimum\":1,\"maximum\":" + 60 + ",\"description\":\"Deadline of level 'full' in seconds. Defaults to " + 10 + "; when it runs out the fingerprint is marked partial.\"}," +
                        "\"save\":{\"type\":\"string\",\"description\":\"Keep this fingerprint under this label and watch the document from now on.\"}," +
                        "\"compareTo\":{\"type\":\"string\",\"description\":\"Label of a saved fingerprint to compare the new one with.\"}," +
                        "\"forget\":{\"type\":\"boolean\",\"description\":\"With compareTo: drop the saved fingerprint after comparing. Defaults to true.\"}," +
                        "\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}" +
                        "}}",
                    annotations: new ToolAnnotations(
                        readOnlyHint: true,
                        destructiveHint: false,
                        idempotentHint: false ),
                    hasSideEffects: true ))
        {
        }

        protected override void Validate(FingerprintArguments arguments)
        {
            // Parse runs here only for any exception it may raise, so malformed arguments are
            // rejected before Execute; its plan is discarded and Execute parses again.
            arguments.Parse();
        }

        protected override ToolCallResult Execute(FingerprintArguments arguments, McpToolContext context)
        {
            // Fingerprints need the Revit API, so any other context is refused with an exception
            // rather than an error result.
            var revit = context as RevitToolContext
                        ?? throw new InvalidOperationException("lormetra_dev_fingerprint runs only inside Revit.");

            FingerprintPlan plan = arguments.Parse();
            Document document = revit.GetDocument(arguments.Document);

            FingerprintBaseline? baseline = null;
            string? compareTo = plan.CompareTo;

            if (compareTo != null)
            {
                // Peek is used here and Take only in the forget step below, after the comparison
                // is made, so a call that throws before then leaves the baseline stored.
                baseline = _baselines.Peek(compareTo);

                if (baseline == null)
                {
                    IReadOnlyList<string> saved = _baselines.Labels;

                    // An unknown label is a parameter error; the message lists the stored labels,
                    // for example "Saved: before, dryrun.", or says that none is saved.
                    throw new McpInvalidParamsException(
                        saved.Count == 0
                            ? $"No fingerprint is saved under '{compareTo}' (none is saved: call with 'save' first)."
                            : $"No fingerprint is saved under '{compareTo}'. Saved: {string.Join(", ", saved)}.");
                }
            }

            // A baseline is comparable only with the same document, matched by title; comparing
            // against another open document would report every difference between two models.
            if (baseline != null && baseline.DocumentTitle != document.Title)
            {
                throw new McpInvalidParamsException(
                    $"The fingerprint '{plan.CompareTo}' was taken of '{baseline.DocumentTitle}', not of '{document.Title}'.");
            }

            // Timing starts before the watch opens, so the reported milliseconds cover collecting
            // the fingerprint and reading the watch.
            Stopwatch stopwatch = Stopwatch.StartNew();
            Fingerprint fingerprint;
            ModelWatchResult result;

            // A watch spans the collection itself, so its result shows whether taking the
            // fingerprint touched the document; the watch is disposed before the report is built.
            using (var watch = new ModelWatch(document))
            {
                // plan.Deadline limits the 'full' level; when it runs out the fingerprint comes
                // back with Partial set.
                fingerprint = StateFingerprint.Collect(revit, document, plan.Level, plan.Deadline);
                result = watch.Result();
            }

            var report = new FingerprintResult(fingerprint, result, stopwatch.ElapsedMilliseconds);
            var warnings = new List<string>();

            if (fingerprint.Partial)
            {
                // With a 10 s deadline the warning reads "did not finish in 10 s"; {0:0} rounds
                // fractional seconds to a whole number.
                warnings.Add(
                    string.Format(
                        "The full level did not finish in {0:0} s: the counts are left out. Raise timeoutSeconds, or use 'quick'.",
                        plan.Deadline.TotalSeconds));
            }

            if (baseline != null)
            {
                report.ComparedTo = plan.CompareTo;
                // The baseline's own watch, started when it was saved, supplies what happened
                // between the two calls; it is read here, before the forget step below may dispose
                // the baseline.
                report.Difference = FingerprintDiff.Compare(baseline.Fingerprint, fingerprint, baseline.Watch.Result());
            }

            // Forgetting runs before saving, so save and compareTo with the same label replace the
            // old baseline: Take removes it and disposes its watch, then Put stores the new one;
            // the null-conditional covers a label already gone.
            if (plan.Forget && compareTo != null)
            {
                _baselines.Take(compareTo)?.Dispose();
            }

            if (plan.Save is { } label)
            {
                // The new baseline gets a fresh watch started after this fingerprint was taken, so
                // a later comparison sees only changes made after this call; the baselines Put
                // returns as no longer kept, such as one replaced under the same label, are
                // disposed here.
                IReadOnlyList<FingerprintBaseline> displaced =
                    _baselines.Put(label, new FingerprintBaseline(document.Title, fingerprint, new ModelWatch(document)));

                foreach (FingerprintBaseline discarded in displaced)
                {
                    discarded.Dispose();
                }

                report.Saved = label;
            }

            // Warnings stay null rather than an empty list when there is nothing to warn about.
            report.Warnings = warnings.Count == 0 ? null : warnings;
            return ToolCallResult.Structured(report.Summary(), report);
        }

        public void Dispose()
        {
            // Empties the store and disposes each baseline it held, which stops the watches they
            // own.
            foreach (FingerprintBaseline baseline in _baselines.Clear())
            {
                baseline.Dispose();
            }
        }
    }

    /// <summary>Arguments of the two <c>lormetra_dev_*_model</c> tools that take a file path.</summary>
    internal sealed class DevOpenModelArguments
    {
        /// <summary>
        /// JsonRequired makes deserialization fail when path is absent; the empty default only
        /// covers construction in code.
        /// </summary>
        [JsonRequired]
        [JsonPropertyName("path")]
        public string Path { get; set; } = string.Empty;
    }

    /// <summary>What a dev tool did to the active document.</summary>
    internal sealed class DevModelResult
    {
        [JsonPropertyName("document")]
        public string Document { get; set; } = string.Empty;

        [JsonPropertyName("path")]
        public string Path { get; set; } = string.Empty;
    }

    /// <summary><c>lormetra_dev_open_model</c> — opens a model of the self-test folder in Revit.</summary>
    internal sealed class LormetraDevOpenModelTool : McpTool<DevOpenModelArguments>
    {
        public LormetraDevOpenModelTool()
            : base(
                new ToolDefinition(
                    name: "lormetra_dev_open_model",
                    title: "Open test model",
                    description:
                        "Development only. Opens a Revit model and makes it the active document. Works only with a copy of a "
                        + "test model in the self-test folder (%LocalAppData%\\Lormetra\\Mcp\\selftest), never with a real model. "
                        + "A workshared copy is detached from its central model and saved as '<name>-detached.rvt' next to it; "
                        + "the result gives the path of the opened file.",
                    inputSchemaJson:
                        "{\"type\":\"object\",\"properties\":{\"path\":{\"type\":\"string\",\"description\":\"Full path of the .rvt copy inside the self-test folder.\"}},\"required\":[\"path\"]}",
                    annotations: new ToolAnnotations(
                        readOnlyHint: false,
                        destructiveHint: false,
                        idempotentHint: true ),
                    hasSideEffects: true ))
        {
        }

        protected override void Validate( DevOpenModelArguments arguments )
        {
            // Rejects any path outside the self-test folder before Revit is touched; whether the
            // file exists is checked only in Execute.
            if ( !SelfTestPaths.IsSelfTestDocument( arguments.Path ) )
            {
                throw new McpInvalidParamsException( $"path must be a file inside {SelfTestPaths.Root}: copy the test model there first." );
            }
        }

        protected override ToolCallResult Execute( DevOpenModelArguments arguments, McpToolContext context )
        {
            // A direct cast: unlike the fingerprint tool, a context that is not a RevitToolContext
            // fails here with InvalidCastException.
            var revit = (RevitToolContext)context;

            // A missing file becomes a tool error result, not a parameter exception.
            if ( !File.Exists( arguments.Path ) )
            {
                return ToolCallResult.Error( "File not found: " + arguments.Path );
            }

            Document document;
            bool detached = false;

            try
            {
                // BasicFileInfo reads the file's header without opening the model, so the
                // workshared check happens before anything is loaded.
                bool workshared = BasicFileInfo.Extract( arguments.Path ).IsWorkshared;

                if ( workshared )
                {
                    // Example: selftest\Walls.rvt gives selftest\Walls-detached.rvt in the same
                    // folder.
                    string detachedPath = Path.Combine(
                        Path.GetDirectoryName( arguments.Path )!,
                        Path.GetFileNameWithoutExtension( arguments.Path ) + "-detached.rvt" );

                    // Checked before opening, so an existing detached copy leads to an error with
                    // no document opened.
                    if ( File.Exists( detachedPath ) )
                    {
                        return ToolCallResult.Error( "File already exists: " + detachedPath + ". Open it directly or use a new copy." );
                    }

                    // Detaching keeps the worksets but cuts the document's link to its central
                    // model.
                    var options = new OpenOptions { DetachFromCentralOption = DetachFromCentralOption.DetachAndPreserveWorksets };

                    // This overload needs a ModelPath; false is passed as the detach-and-prompt
                    // flag, so Revit does not ask the user.
                    document = revit.UiApplication
                                    .OpenAndActivateDocument( ModelPathUtils.ConvertUserVisiblePathToModelPath( arguments.Path ), options, false )
                                    .Document;

                    // The detached document is saved as its own central file at the detached path;
                    // OverwriteExistingFile false makes SaveAs fail rather than replace a file.
                    var saveOptions = new SaveAsOptions { OverwriteExistingFile = false };
                    saveOptions.SetWorksharingOptions( new WorksharingSaveAsOptions { SaveAsCentral = true } );
                    document.SaveAs( detachedPath, saveOptions );
                    detached = true;
                }
                else
                {
                    document = revit.UiApplication.OpenAndActivateDocument( arguments.Path ).Document;
                }
            }
            catch ( Autodesk.Revit.Exceptions.ApplicationException exception )
            {
                // Only Revit application exceptions become an error result; any other exception
                // propagates.
                return ToolCallResult.Error( "Revit could not open the model: " + exception.Message );
            }

            // The refusal check runs after opening: a document it would refuse stays open and is
            // only flagged with a warning in the summary.
            string? refusal = SelfTestDocuments.Refusal( document );

            return ToolCallResult.Structured(
                "Opened '" + document.Title + "' as the active document" + ( detached ? ", detached from its central model and saved as its own central model in the self-test folder." : "." )
                + ( refusal == null ? string.Empty : " Warning: " + refusal ),
                new DevModelResult { Document = document.Title, Path = document.PathName } );
        }
    }

    /// <summary>The outcome of <c>lormetra_dev_new_model</c>.</summary>
    internal sealed class DevNewModelResult
    {
        [JsonPropertyName("template")]
        public string? Template { get; set; }

        [JsonPropertyName("document")]
        public string Document { get; set; } = string.Empty;

        [JsonPropertyName("path")]
        public string Path { get; set; } = string.Empty;

        [JsonPropertyName("wallIds")]
        public long[] WallIds { get; set; } = System.Array.Empty<long>();
    }

    /// <summary><c>lormetra_dev_new_model</c> — creates and saves a test model in the self-test folder.</summary>
    internal sealed class LormetraDevNewModelTool : McpTool<DevOpenModelArguments>
    {
        /// <summary>
        /// Revit's internal length unit is the foot; 1 m = 3.2808… ft, so the 12 m wall becomes
        /// about 39.37 ft.
        /// </summary>
        private const double FeetPerMeter = 3.280839895013123;

        public LormetraDevNewModelTool()
            : base(
                new ToolDefinition(
                    name: "lormetra_dev_new_model",
                    title: "Create test model",
                    description:
                        "Development only. Creates a new project from the default project template of this Revit version, "
                        + "adds a few walls, saves it to the given path in the self-test folder (%LocalAppData%\\Lormetra\\Mcp\\selftest) "
                        + "and makes it the active document.",
                    inputSchemaJson:
                        "{\"type\":\"object\",\"properties\":{\"path\":{\"type\":\"string\",\"description\":\"Full path of the new .rvt inside the self-test folder; must not exist.\"}},\"required\":[\"path\"]}",
                    annotations: new ToolAnnotations(
                        readOnlyHint: false,
                        destructiveHint: false,
                        idempotentHint: false ),
                    hasSideEffects: true ))
        {
        }

        protected override void Validate( DevOpenModelArguments arguments )
        {
            // Besides lying in the self-test folder, the path must end in .rvt, ignoring case,
            // because the project is saved there as a new file.
            if ( !SelfTestPaths.IsSelfTestDocument( arguments.Path ) || !arguments.Path.EndsWith( ".rvt", StringComparison.OrdinalIgnoreCase ) )
            {
                throw new McpInvalidParamsException( $"path must be an .rvt file inside {SelfTestPaths.Root}." );
            }
        }

        protected override ToolCallResult Execute( DevOpenModelArguments arguments, McpToolContext context )
        {
            var revit = (RevitToolContext)context;

            // The configured template wins when its file exists; otherwise VersionNumber selects
            // the ProgramData template folder of this Revit version.
            string? template = FindTemplate( revit.Configuration.NewModelTemplate, revit.UiApplication.Application.VersionNumber );

            if ( template == null )
            {
                // The error names the configuration file, or LormetraMcpRevit.json when no source
                // path is known.
                return ToolCallResult.Error( $"No project template (*.rte) found in ProgramData: set NewModelTemplate in {revit.Configuration.SourcePath ?? "LormetraMcpRevit.json"} to a template's path." );
            }

            // The new project is unsaved; from here on any exception closes it without saving and
            // is then rethrown.
            Document document = revit.UiApplication.Application.NewProjectDocument( template );

            try
            {
                long[] wallIds = AddWalls( document );
                var saveOptions = new SaveAsOptions { OverwriteExistingFile = false };

                // A template can yield a workshared project; it is saved as a non-central file and
                // returned as it is, without the close-and-reopen below.
                if ( document.IsWorkshared )
                {
                    // Detached from the central model: a test model has no users.
                    saveOptions.SetWorksharingOptions(
                        new WorksharingSaveAsOptions { SaveAsCentral = false } );

                    document.SaveAs( arguments.Path, saveOptions );

                    return ToolCallResult.Structured(
                        $"Created '{arguments.Path}' from the project template {template}, detached from its central model.",
                        new DevNewModelResult { Template = template, Document = document.Title, Path = arguments.Path, WallIds = wallIds } );
                }

                // A non-workshared project is saved, closed without saving again and reopened
                // through the UI so it becomes the active document at the saved path; the result's
                // title comes from the reopened document.
                document.SaveAs( arguments.Path, saveOptions );
                document.Close( false );
                Document opened = revit.UiApplication.OpenAndActivateDocument( arguments.Path ).Document;

                return ToolCallResult.Structured(
                    $"Created and opened '{arguments.Path}' from the project template {template} (not a workshared project, no central model needed).",
                    new DevNewModelResult { Template = template, Document = opened.Title, Path = arguments.Path, WallIds = wallIds } );
            }
            catch
            {
                // Closing without saving discards the unsaved project, so a failed call leaves no
                // stray document open.
                document.Close( false );
                throw;
            }
        }

        /// <summary>Uses the configured template when it points to an existing file, else a metric
        /// default template of this version from ProgramData, the English one first.</summary>
        private static string? FindTemplate( string? configured, string version )
        {
            // A configured template is used only if its file exists; otherwise the search falls
            // back without reporting the configured value.
            if ( !string.IsNullOrEmpty( configured ) && File.Exists( configured ) )
            {
                return configured;
            }

            // Example: version "2024" gives <ProgramData>\Autodesk\RVT 2024\Templates.
            string templatesDirectory = Path.Combine(
                Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ),
                "Autodesk", "RVT " + version, "Templates" );

            if ( !Directory.Exists( templatesDirectory ) )
            {
                return null;
            }

            // Default_M_ picks the metric default templates; the _ENU one wins when present, else
            // the first one GetFiles returns, an order the API does not guarantee.
            var templates = Directory.GetFiles( templatesDirectory, "Default_M_*.rte" );

            return Enumerable.FirstOrDefault( templates, path => path.EndsWith( "_ENU.rte", StringComparison.OrdinalIgnoreCase ) )
                   ?? templates.FirstOrDefault();
        }

        private static long[] AddWalls( Document document )
        {
            (double x, double y)[] corners = { (0, 0), (12, 0), (12, 8), (0, 8) };
            // Each corner joins the next, wrapping with % so index 3 joins (0, 8) back to (0, 0):
            // a closed 12 × 8 m rectangle.
            var lines = corners.Select( ( c, i ) => Line.CreateBound( Point( c ), Point( corners[( i + 1 ) % corners.Length] ) ) ).ToList();

            // A fifth wall along x = 6 m splits the rectangle into two 6 × 8 m halves.
            lines.Add( Line.CreateBound( Point( (6, 0) ), Point( (6, 8) ) ) );

            // Walls can be created only inside a transaction; the using disposes it on an
            // exception, which rolls back a transaction that was not committed.
            using var transaction = new Transaction( document, "Lormetra self-test — walls" );
            transaction.Start();

            // Takes the level whose elevation is closest to 0 in either direction, so -3 beats
            // 4000; a template without levels gets a new level at elevation 0.
            Level level = new FilteredElementCollector( document ).OfClass( typeof( Level ) ).Cast<Level>()
                             .OrderBy( l => Math.Abs( l.Elevation ) )
                             .FirstOrDefault()
                          ?? Level.Create( document, 0 );

            // When the document has phases, the first becomes the created phase of each wall;
            // otherwise the walls keep Revit's own default.
            Phase? phase = document.Phases.Size > 0 ? document.Phases[0] : null;
            var ids = new List<long>();

            foreach ( Line line in lines )
            {
                // false creates non-structural walls on the chosen level.
                Wall wall = Wall.Create( document, line, level.Id, false );

                if ( phase != null )
                {
                    wall.CreatedPhaseId = phase.Id;
                }

                ids.Add( RevitIds.ToLong( wall.Id ) );
            }

            // Any commit status other than Committed throws, and Execute's catch then closes the
            // unsaved document.
            if ( transaction.Commit() != TransactionStatus.Committed )
            {
                throw new InvalidOperationException( "Revit rolled back the walls of the test model." );
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Maps a point in meters on the plane z = 0 to Revit feet; (6, 8) becomes about (19.69,
        /// 26.25).
        /// </summary>
        private static XYZ Point( (double x, double y) meters ) => new XYZ( meters.x * FeetPerMeter, meters.y * FeetPerMeter, 0 );
    }

    /// <summary><c>lormetra_dev_save</c> — saves the active document, so Revit never asks to save when Lormetra closes it.</summary>
    internal sealed class LormetraDevSaveTool : McpTool<McpDocumentArguments>
    {
        public LormetraDevSaveTool()
            : base(
                new ToolDefinition(
                    name: "lormetra_dev_save",
                    title: "Save test model",
                    description:
                        "Development only. Saves a copy of a test model in the self-test folder, so Revit can close without "
                        + "asking to save. Refuses any other document.",
                    inputSchemaJson:
                        "{\"type\":\"object\",\"properties\":{\"document\":{\"type\":\"string\",\"description\":\"Title of an open Revit document as listed by lormetra_get_context. Defaults to the active document.\"}}}",
                    annotations: new ToolAnnotations(
                        readOnlyHint: false,
                        destructiveHint: false,
                        idempotentHint: true ),
                    hasSideEffects: true ))
        {
        }

        protected override ToolCallResult Execute( McpDocumentArguments arguments, McpToolContext context )
        {
            Document document = ((RevitToolContext)context).GetDocument( arguments.Document );
            // Any refusal text means the document is left unsaved and that text is returned as the
            // error.
            string? refusal = SelfTestDocuments.Refusal( document );

            if ( refusal != null )
            {
                return ToolCallResult.Error( refusal );
            }

            try
            {
                // Save writes to the document's existing path; Revit application failures become
                // an error result.
                document.Save();
            }
            catch ( Autodesk.Revit.Exceptions.ApplicationException exception )
            {
                return ToolCallResult.Error( "Revit could not save the model: " + exception.Message );
            }

            return ToolCallResult.Structured(
                $"Saved '{document.Title}'.",
                new DevModelResult { Document = document.Title, Path = document.PathName } );
        }
    }
}
