/*
 * Applies a StagePlan, parsed from the arguments, to the Revit main window in a fixed order:
 * ribbon tab, Project Browser, Properties palette, then window size or state. The window state is
 * read before and after the changes. The 'after' palette values come from what each palette change
 * reported, and are null for palettes that were not requested. Problems in any step are collected
 * in one shared failed list instead of failing the call, so the other parts still run. The summary
 * line is built from the applied and failed lists.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Puts the Revit window in the state a screen recording starts from: window size and place,
    /// Project Browser and Properties palettes, and the active ribbon tab. Each part is
    /// independent, only the named ones are changed, and anything that could not be set is reported
    /// instead of failing the whole call.
    /// </summary>
    internal sealed partial class LormetraStageTool : McpTool<StageArguments>
    {
        public const string Name = "lormetra_stage";

        /// <summary>
        /// A single instance lives as long as the tool and is reused by every call.
        /// </summary>
        private readonly StagePalettes _palettes = new StagePalettes();

        public LormetraStageTool()
            : base(new ToolDefinition(
                name: Name,
                title: "Prepare the Revit window for recording",
                description: "Sets up the Revit window so that every take of a screen recording "
                    + "starts the same way: the window size and place (real screen pixels, the "
                    + "visible frame; or maximize/restore), the Project Browser and Properties "
                    + "palettes (show/hide) and the active ribbon tab (title as the user sees it, "
                    + "or its id). Name only what you want to change. Without arguments it only "
                    + "reports the state. The result has 'before' and 'after' in the same words as "
                    + "the arguments: pass the values of 'before' back to put the window as it was. "
                    + "Changes only what is shown on screen, not the model. Works in the active "
                    + "document.",
                inputSchemaJson: "{\"type\":\"object\",\"properties\":{"
                    + "\"window\":{\"type\":\"object\","
                    + "\"description\":\"Either 'action' or 'width' and 'height'.\","
                    + "\"properties\":{"
                    + "\"action\":{\"type\":\"string\",\"enum\":[\"maximize\",\"restore\"]},"
                    + "\"width\":{\"type\":\"integer\",\"minimum\":640,\"maximum\":7680"
                        + ",\"description\":\"Width of the visible window frame in pixels.\"},"
                    + "\"height\":{\"type\":\"integer\",\"minimum\":360,\"maximum\":4320"
                        + ",\"description\":\"Height of the visible window frame in pixels.\"},"
                    + "\"x\":{\"type\":\"integer\",\"description\":\"Left edge on the screen in pixels; give together with y. Left out: the window stays where it is.\"},"
                    + "\"y\":{\"type\":\"integer\",\"description\":\"Top edge on the screen in pixels; give together with x.\"}"
                    + "}},"
                    + "\"projectBrowser\":{\"type\":\"string\",\"enum\":[\"show\",\"hide\"],\"description\":\"The Project Browser palette.\"},"
                    + "\"properties\":{\"type\":\"string\",\"enum\":[\"show\",\"hide\"],\"description\":\"The Properties palette.\"},"
                    + "\"ribbonTab\":{\"type\":\"string\",\"description\":\"Title or id of the ribbon tab to make active, for example Lormetra.\"}"
                    + "}}",
                annotations: ViewNavigation.Annotations))
        {
        }

        protected override void Validate(StageArguments arguments)
        {
            // Parsing here rejects bad arguments before Execute runs; Execute parses again to get
            // the plan it applies.
            arguments.Parse();
        }

        protected override ToolCallResult Execute(StageArguments arguments, McpToolContext context)
        {
            if (!(context is RevitToolContext revit))
            {
                throw new InvalidOperationException("lormetra_stage runs only inside Revit.");
            }
            StagePlan plan = arguments.Parse();
            UIApplication application = revit.UiApplication;
            // The same handle is used for reading the state and for moving or resizing the window.
            nint mainWindow = application.MainWindowHandle;
            // Filled by both state reads, the ribbon step, both palette steps and the window step;
            // it is returned in the result.
            var failed = new List<string>();

            // Null palette values make the state read take the palettes from the UI; the later
            // read gets the outcomes of the palette changes instead.
            StageState before = ReadState(application, mainWindow, failed, projectBrowser: null, properties: null);

            var applied = new List<string>();
            // Set through ref by StageReport.RecordPalette and passed on to the summary.
            bool uiOperationFailed = false;
            if (plan.RibbonTab != null)
            {
                try
                {
                    StageRibbon.Activate(plan.RibbonTab);
                    applied.Add("ribbon tab '" + plan.RibbonTab + "'");
                }
                catch (Exception ex) when (!(ex is McpErrorException))
                {
                    failed.Add("ribbon tab '" + plan.RibbonTab + "': " + ex.Message);
                }
            }

            bool? projectBrowserAfter = null;
            if (plan.ProjectBrowser.HasValue)
            {
                PaletteSetOutcome outcome = _palettes.Set(application, StagePalette.ProjectBrowser, plan.ProjectBrowser.Value, failed);
                projectBrowserAfter = StageReport.RecordPalette("Project Browser", plan.ProjectBrowser.Value, outcome, applied, ref uiOperationFailed);
            }
            bool? propertiesAfter = null;
            if (plan.Properties.HasValue)
            {
                PaletteSetOutcome outcome = _palettes.Set(application, StagePalette.Properties, plan.Properties.Value, failed);
                propertiesAfter = StageReport.RecordPalette("Properties", plan.Properties.Value, outcome, applied, ref uiOperationFailed);
            }
            if (plan.Window != WindowChange.None)
            {
                // Apply reports its problems only into failed. A sized change with width 1280 and
                // height 720 is recorded as "window 1280 x 720".
                StageWindow.Apply(mainWindow, plan, failed);
                applied.Add(plan.Window == WindowChange.Maximize ? "window maximized"
                    : plan.Window == WindowChange.Restore ? "window restored"
                    : string.Format("window {0} x {1}", plan.Width, plan.Height));
            }

            StageState after = ReadState(application, mainWindow, failed, projectBrowserAfter, propertiesAfter);
            // plan.IsEmpty tells the summary that the call only reported the state.
            string line = StageReport.FormatSummary(plan.IsEmpty, applied, failed, uiOperationFailed);
            return ToolCallResult.Structured(line, new StageResult(before, after, failed));
        }
    }
}
