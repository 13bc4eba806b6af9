using Autodesk.Revit.UI;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Puts the Revit window into the size, place and layout a recorded take starts from, and
/// reports what it was before.
/// </summary>
/// <remarks>
/// <para>
/// A recording of an agent's actions starts the same way only if the window, the palettes and
/// the ribbon start the same way. The tool owns that part of the setup so no take depends on a
/// human dragging the window back into place.
/// </para>
/// <para>
/// Every change it makes is to what is shown on screen, never to the model.
/// </para>
/// </remarks>
internal sealed class LormetraStageTool : McpTool<StageArguments>
{
    /// <summary>The stable name agents call the tool by.</summary>
    public const string Name = "lormetra_stage";

    /// <summary>
    /// One instance per tool, so palette state it keeps lasts across calls rather than per call.
    /// </summary>
    private readonly StagePalettes _palettes = new();

    /// <summary>Defines the tool.</summary>
    public LormetraStageTool()
        : base(new ToolDefinition(
            name: Name,
            title: "Prepare the Revit window for recording",
            description:
                "Sets up the Revit window so that every take of a screen recording starts the "
                + "same way: the window size and place (real screen pixels, the visible frame; "
                + "or maximize/restore), the Project Browser and Properties palettes (show/hide) "
                + "and the active ribbon tab (title as the user sees it, or its id). Name only "
                + "what you want to change. Without arguments it only reports the state. The "
                + "result has 'before' and 'after' in the same words as the arguments: pass the "
                + "values of 'before' back to put the window as it was. Changes only what is "
                + "shown on screen, not the model. Works in the active document.",
            inputSchemaJson:
                "{\"type\":\"object\",\"properties\":{" +
                "\"window\":{\"type\":\"object\",\"description\":\"Either 'action' or 'width' and 'height'.\",\"properties\":{" +
                    "\"action\":{\"type\":\"string\",\"enum\":[\"maximize\",\"restore\"]}," +
                    "\"width\":{\"type\":\"integer\",\"minimum\":640,\"maximum\":7680,\"description\":\"Width of the visible window frame in pixels.\"}," +
                    "\"height\":{\"type\":\"integer\",\"minimum\":360,\"maximum\":4320,\"description\":\"Height of the visible window frame in pixels.\"}," +
                    "\"x\":{\"type\":\"integer\",\"description\":\"Left edge on the screen in pixels; give together with y. Left out: the window stays where it is.\"}," +
                    "\"y\":{\"type\":\"integer\",\"description\":\"Top edge on the screen in pixels; give together with x.\"}" +
                "}}," +
                "\"projectBrowser\":{\"type\":\"string\",\"enum\":[\"show\",\"hide\"],\"description\":\"The Project Browser palette.\"}," +
                "\"properties\":{\"type\":\"string\",\"enum\":[\"show\",\"hide\"],\"description\":\"The Properties palette.\"}," +
                "\"ribbonTab\":{\"type\":\"string\",\"description\":\"Title or id of the ribbon tab to make active, for example Lormetra.\"}" +
                "}}",
            annotations: ViewNavigation.Annotations))
    {
    }

    /// <inheritdoc />
    protected override void Validate(StageArguments arguments) => arguments.Parse();

    /// <inheritdoc />
    protected override ToolCallResult Execute(StageArguments arguments, McpToolContext context)
    {
        if (context is not RevitToolContext revit)
        {
            throw new InvalidOperationException("lormetra_stage runs only inside Revit.");
        }

        StagePlan plan = arguments.Parse();
        UIApplication application = revit.UiApplication;
        // The main window, for the state it reports and for sizing it.
        nint handle = application.MainWindowHandle;
        var notes = new List<string>();
        // Read before any change so 'before' can be passed back to undo this call.
        StageState before = ReadState(application, handle, notes);
        var changes = new List<string>();

        bool? projectBrowserSet = null, propertiesSet = null;
        bool palettesScheduled = false;
        // The ribbon is set first, then palettes, then the window; each step adds its own notes,
        // and a failing one stops the ones after it.
        if (plan.RibbonTab is not null)
        {
            StageRibbon.Activate(plan.RibbonTab);
            changes.Add($"ribbon tab '{plan.RibbonTab}'");
        }

        if (plan.ProjectBrowser is { } browser)
        {
            var outcome = _palettes.Set(application, StagePalette.ProjectBrowser, browser, notes);
            // A scheduled palette change sets the shared flag, which the summary reports
            // once.
            projectBrowserSet = StageReport.RecordPalette("Project Browser", browser, outcome, changes, ref palettesScheduled);
        }

        if (plan.Properties is { } properties)
        {
            var outcome = _palettes.Set(application, StagePalette.Properties, properties, notes);
            propertiesSet = StageReport.RecordPalette("Properties", properties, outcome, changes, ref palettesScheduled);
        }

        // An empty plan changes nothing here, so a call without arguments only reports.
        if (plan.Window != WindowChange.None)
        {
            StageWindow.Apply(handle, plan, notes);
            changes.Add(plan.Window switch
            {
                WindowChange.Maximize => "window maximized",
                WindowChange.Restore => "window restored",
                _ => $"window {plan.Width} x {plan.Height}",
            });
        }

        // after, not the values asked for: it reports what really is, and the frame may have
        // refused or changed part of what was asked.
        StageState after = ReadState(application, handle, notes, projectBrowserSet, propertiesSet);
        return ToolCallResult.Structured(
            StageReport.FormatSummary(plan.IsEmpty, changes, notes, palettesScheduled),
            new StageResult(before, after, notes));
    }

    /// <summary>
    /// What can be read from the window as it is.
    /// </summary>
    /// <remarks>
    /// A ribbon that will not say which tab is active is a gap in the report, not a reason to
    /// lose what the other parts of it read.
    /// </remarks>
    private static StageState ReadState(UIApplication application, nint window, ICollection<string> warnings,
        bool? projectBrowserSet = null, bool? propertiesSet = null)
    {
        string? ribbonTab = null;
        // Only the ribbon read is guarded; a failure reading the window or palettes still fails
        // the call.
        try
        {
            ribbonTab = StageRibbon.ActiveTitle();
        }
        catch (Exception error) when (error is not OutOfMemoryException)
        {
            warnings.Add("The active ribbon tab could not be read: " + error.Message);
        }

        StageWindowState windowState = StageWindow.Read(window);
        return new StageState(windowState,
            projectBrowserSet ?? StagePalettes.IsVisible(StagePalette.ProjectBrowser),
            propertiesSet ?? StagePalettes.IsVisible(StagePalette.Properties),
            ribbonTab);
    }
}
