/*
 * Builds the list of tool definitions the adapter reports to the AI client: seven fixed adapter
 * tools, then the tools of enabled plugins. Plugin tools come from the live plugins and the cached
 * snapshots, and each source is first reduced to the newest definition per name. Live definitions
 * are kept over cached ones, and the merged set is sorted so the order stays the same between
 * calls. Definitions are JSON text or JsonElements, and they pass through a mutable JsonNode copy
 * whenever a revitProcessId property has to be added. Every call parses the JSON again and returns
 * fresh, self-contained JsonElements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lormetra.Mcp.Adapter.Discovery;

namespace Lormetra.Mcp.Adapter.Routing;

/// <summary>
/// Builds the tool list seen by the AI client: the adapter's own tools plus the tools reported by
/// the reachable Revit plugins and by plugins remembered in the cache.
/// </summary>
internal static class ToolAggregator
{
    /// <summary>
    /// The same name is written inside the JSON of ListInstancesDefinition; nothing in code ties
    /// the two together, so a rename has to change both.
    /// </summary>
    public const string ListInstancesTool = "lormetra_list_revit_instances";

    /// <summary>
    /// Like the other tool-name constants, it must match the "name" field of its definition text
    /// below.
    /// </summary>
    public const string DiagnosticsTool = "lormetra_diagnostics";

    public const string ScreenshotTool = "lormetra_screenshot";

    public const string TimelineTool = "lormetra_timeline";

    public const string DialogsTool = "lormetra_dialogs";

    public const string DialogClickTool = "lormetra_dialog_click";

    public const string UiReadTool = "lormetra_ui_read";

    /// <summary>
    /// Property name added by WithRevitProcessId to the input schema of every plugin tool and of
    /// four adapter tools.
    /// </summary>
    public const string RevitProcessIdArgument = "revitProcessId";

    /// <summary>Name prefix of the tools shared by all plugins (<c>lormetra_</c>).</summary>
    private const string SharedPrefix = "lormetra_";

    /// <summary>
    /// A tool that lacks a string "name" property makes Newest throw, so one bad plugin tool stops
    /// the whole build. Cached plugins are filtered by the same enabled test as live ones. Example:
    /// with a live screenshot plugin at 1.2.0 and a cached one at 2.0.0, both reporting "x_tool",
    /// the live 1.2.0 definition is returned, because the two groups are reduced separately and
    /// merged with TryAdd.
    /// </summary>
    public static IReadOnlyList<JsonElement> Build(IReadOnlyList<IPluginEndpoint> plugins,
        IReadOnlyList<CachedPlugin>? cached = null, Func<string, bool>? isPluginEnabled = null)
    {
        // A plugin switched off in settings contributes no tools.
        var enabled = isPluginEnabled ?? (_ => true);
        // Newest definition wins among the live plugins; the dictionary below keeps the live
        // definitions, so a running plugin shadows a leftover cached snapshot.
        var map = Newest(plugins.Where(p => enabled(p.Info.PluginId)).Select(p => (p.Info.LormetraMcpVersion, p.Tools)));

        // Then plugins that are not running right now, remembered in the cache from an earlier
        // call; a live tool of the same name stays.
        foreach (var (name, tool) in Newest((cached ?? []).Where(p => enabled(p.PluginId))
                     .Select(p => (p.LormetraMcpVersion, p.Tools))))
        {
            // TryAdd returns false and leaves the live entry untouched when the name is already
            // present, so no version comparison happens between a live and a cached definition.
            map.TryAdd(name, tool);
        }

        // One order chosen deliberately: insertion order would depend on which Revit answered
        // first and reshuffle the list between calls. The adapter's own tools lead; among plugin
        // tools, names with the shared prefix first, the others after, both by name, Ordinal.
        var pluginTools = map
            .OrderBy(pair => pair.Key.StartsWith(SharedPrefix, StringComparison.Ordinal) ? 0 : 1)
            .ThenBy(pair => pair.Key, StringComparer.Ordinal)
            // Every tool accepts the Revit it is aimed at, whatever its own schema says: one that
            // already defines the property keeps its definition.
            .Select(pair => WithRevitProcessId(pair.Value));

        // Order is fixed: list instances, diagnostics, screenshot, timeline, dialogs, dialog
        // click, UI read. Only screenshot, dialogs, dialog click and UI read get the
        // revitProcessId property here; list instances, diagnostics and timeline keep their
        // schemas as written.
        return new[]
            {
                ListInstancesDefinition(), DiagnosticsDefinition(), WithRevitProcessId(ScreenshotDefinition()),
                TimelineDefinition(), WithRevitProcessId(DialogsDefinition()), WithRevitProcessId(DialogClickDefinition()),
                WithRevitProcessId(UiReadDefinition()),
            }
            .Concat(pluginTools)
            .ToArray();
    }

    /// <summary>
    /// The newest definition of each tool name, by the version of the plugin that reported it;
    /// on equal versions the first one stays.
    /// </summary>
    private static Dictionary<string, JsonElement> Newest(IEnumerable<(string Version, IReadOnlyList<JsonElement> Tools)> sources)
    {
        // Names compare Ordinal, so "Lormetra_x" and "lormetra_x" are two tools.
        var result = new Dictionary<string, (JsonElement Tool, Version Version)>(StringComparer.Ordinal);
        // Sources are walked in the order given, which makes the order of the plugins list decide
        // ties between equal versions.
        foreach (var (versionText, tools) in sources)
        {
            // "0.3.0" as well as "0.3.0.7+abc" and "1.0.0-rc1": in both cases Version is the
            // leading components.
            var version = ParseVersion(versionText);
            // Tools from one source share that source's parsed version, so within one plugin the
            // first of two same-named tools wins, because the second is never strictly greater.
            foreach (var tool in tools)
            {
                // GetProperty throws KeyNotFoundException when "name" is missing, and GetString
                // throws when the value is not a string; a JSON null name yields null, and the
                // null-forgiving operator does not stop it.
                var name = tool.GetProperty("name").GetString()!;
                // Version compares component by component, so "0.10.0" beats "0.3.0", and "0.3.0"
                // beats "0.3", since an unset build number is -1. "1.2.0-rc1" and "1.2.0" both
                // parse to 1.2.0 and tie. A single-part "3" or an empty string fails TryParse and
                // counts as 0.0, which loses to any readable version.
                if (!result.TryGetValue(name, out var held) || version > held.Version)
                {
                    // The parsed version is stored beside the tool so later sources are compared
                    // against it without parsing again.
                    result[name] = (tool, version);
                }
            }
        }

        // The versions are dropped here; the order of the returned dictionary does not matter,
        // because Build sorts it.
        return result.ToDictionary(pair => pair.Key, pair => pair.Value.Tool, StringComparer.Ordinal);
    }

    /// <summary>
    /// A version string to compare: the leading version, anything behind a <c>+</c> (commit hash)
    /// or <c>-</c> (prerelease tag) is ignored; an unreadable version counts as 0.0.
    /// </summary>
    public static Version ParseVersion(string text) =>
        Version.TryParse(text.Split(['-', '+'])[0], out var version) ? version : new Version(0, 0);

    /// <summary>The tool definition with the <see cref="RevitProcessIdArgument"/> property added to its input schema, unless it already has one.</summary>
    private static JsonElement WithRevitProcessId(JsonElement tool)
    {
        // JsonElement is read-only, so the definition is copied through its raw text into a
        // mutable JsonObject. AsObject throws if the tool's root is not a JSON object.
        var definition = JsonNode.Parse(tool.GetRawText())!.AsObject();
        // A missing inputSchema, or one that is not an object (for example true), is replaced by a
        // bare {"type":"object"} schema.
        var schema = definition["inputSchema"] as JsonObject ?? new JsonObject { ["type"] = "object" };
        // Needed when the schema was just created, so that it becomes part of the definition.
        definition["inputSchema"] = schema;
        // Same approach one level down: a missing or non-object "properties" becomes an empty
        // object attached to the schema.
        var properties = schema["properties"] as JsonObject ?? [];
        schema["properties"] = properties;
        // The indexer returns null both for a missing key and for a JSON null value, so a property
        // declared as null is replaced with this integer definition.
        properties[RevitProcessIdArgument] ??= new JsonObject
        {
            ["type"] = "integer",
            ["description"] = "Revit process to use, from lormetra_list_revit_instances. Defaults to the most recently active Revit.",
        };
        // The edited node is written out and parsed again to get a JsonElement; Clone copies it
        // out of the document, which the using statement disposes on return.
        using var document = JsonDocument.Parse(definition.ToJsonString());
        return document.RootElement.Clone();
    }

    /// <summary>
    /// This tool and diagnostics take no arguments; their schemas have empty properties and Build
    /// does not add revitProcessId to them.
    /// </summary>
    private static JsonElement ListInstancesDefinition()
    {
        // The description tells the client to pass the listed process id as revitProcessId, the
        // property name held in RevitProcessIdArgument.
        const string text = """
            {"name":"lormetra_list_revit_instances","title":"List running Revit instances","description":"Lists running Revit processes with Lormetra plugins: process id, Revit version, language and plugins. Use the process id as revitProcessId of other tools when several Revit are running; without it, tools use the most recently active Revit. Read-only.","inputSchema":{"type":"object","properties":{}},"annotations":{"readOnlyHint":true,"destructiveHint":false,"idempotentHint":true}}
            """;
        using var document = JsonDocument.Parse(text);
        // Clone is required because the document is disposed when the method returns, and a
        // non-cloned RootElement would point into freed memory.
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Its annotations set readOnlyHint to false even though the description says nothing is
    /// clicked or changed; clients read these hints as written.
    /// </summary>
    private static JsonElement ScreenshotDefinition()
    {
        const string text = """
            {"name":"lormetra_screenshot","title":"Screenshot of the Revit window","description":"Takes pictures (PNG files) of the Revit window with everything on it: the ribbon, Properties, Project Browser, status bar and every open dialog (for example Options), each window in its own file, dialogs first. Returns the file paths: open them with your image reader. Use it to see Revit settings and dialogs or what the user sees on screen. It works while a dialog is open or Revit is busy, also when another window covers Revit, but not when Revit is minimized (then ask the user to restore the window). For a picture of the model in a view use lormetra_snapshot instead. The pictures show everything visible in Revit, including project names and the Windows user name, stay on this computer and are deleted automatically (20 screenshots, 24 hours, 200 MB, and when the AI client closes). It does not click or change anything.","inputSchema":{"type":"object","properties":{"windows":{"type":"string","enum":["all","main","dialogs"],"description":"'all' (default): the main window and the open dialogs; 'main': only the main window; 'dialogs': only the open dialogs."},"maxWidth":{"type":"integer","minimum":256,"maximum":8000,"description":"Make pictures wider than this narrower, in pixels. Defaults to the real size of the window."}}},"annotations":{"readOnlyHint":false,"destructiveHint":false,"idempotentHint":false}}
            """;
        using var document = JsonDocument.Parse(text);
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Timeline gets no revitProcessId in Build, and its schema marks only "action" as required.
    /// </summary>
    private static JsonElement TimelineDefinition()
    {
        const string text = """
            {"name":"lormetra_timeline","title":"Timeline for a screen recording","description":"A log of this session's tool calls with times, to cut a screen recording by. Call with action 'start' just before the user starts the recording (time 00:00 is that moment); while it runs, every tool call is written to a file with its time, duration, arguments and a short answer. 'mark' adds a named point (a scene or a step, name required) that becomes a chapter. 'stop' ends the log, writes a text file with chapters (ready for a video description) and every step, and returns the paths and the chapters. 'status' tells whether a timeline runs. Off until 'start'. Nothing in Revit is changed. The log contains the arguments of the calls (view names, element ids, project names): it stays on this computer in a folder cleaned automatically (20 timelines, 30 days). The recording and the log start at slightly different moments: line them up by the first visible event.","inputSchema":{"type":"object","properties":{"action":{"type":"string","enum":["start","mark","stop","status"]},"name":{"type":"string","maxLength":120,"description":"start: name of the recording (default 'Recording'); mark: name of the scene or step, required."},"note":{"type":"string","maxLength":500,"description":"Optional note for start or mark."}},"required":["action"]},"annotations":{"readOnlyHint":false,"destructiveHint":false,"idempotentHint":false}}
            """;
        using var document = JsonDocument.Parse(text);
        return document.RootElement.Clone();
    }

    /// <summary>
    /// The empty schema here gets revitProcessId added in Build, so this list can be aimed at one
    /// Revit.
    /// </summary>
    private static JsonElement DialogsDefinition()
    {
        const string text = """
            {"name":"lormetra_dialogs","title":"List the open Revit dialogs","description":"Lists the dialogs that are open in Revit (warnings and errors, 'save changes?' questions, the unsigned add-in security dialog, windows of Lormetra plugins), top one first: title, text, buttons with their exact names (a 'caution' mark means the button may delete, overwrite or trust something), checkboxes and other controls (field values are never read, password fields are not shown). It works while a dialog blocks Revit. Read-only. Use lormetra_screenshot to see a dialog, and lormetra_dialog_click to press one of its buttons.","inputSchema":{"type":"object","properties":{}},"annotations":{"readOnlyHint":true,"destructiveHint":false,"idempotentHint":true}}
            """;
        using var document = JsonDocument.Parse(text);
        return document.RootElement.Clone();
    }

    /// <summary>
    /// The only definition here with destructiveHint true. Its dryRun default of true is stated
    /// only in the description text, since the schema carries no default keyword.
    /// </summary>
    private static JsonElement DialogClickDefinition()
    {
        // "dialog" accepts a string title or an integer handle through a JSON Schema type array.
        const string text = """
            {"name":"lormetra_dialog_click","title":"Press a button in a Revit dialog","description":"Presses one button in an open Revit dialog (or a Lormetra plugin window), for example to close a dialog during a screen recording. First call lormetra_dialogs and take the dialog and the exact button name from its answer. By default this only previews: it says what it would press and presses nothing; call again with dryRun false to press. Show the preview to the user first. It never types text, never moves the mouse and never presses a button you did not name; if two buttons have one name it refuses. It only works in windows of the chosen Revit, never in the main window, never in ModelGuard windows (the user answers those). One call presses one button; the answer lists the dialogs that are open afterwards. Buttons marked 'caution' (Delete, Always load and the like) need the user's clear wish.","inputSchema":{"type":"object","properties":{"dialog":{"type":["string","integer"],"description":"Title of the dialog, or its handle number, as lormetra_dialogs lists it. Use the handle when two dialogs have one title."},"button":{"type":"string","maxLength":200,"description":"Exact name of the button as lormetra_dialogs lists it (case matters)."},"automationId":{"type":"string","description":"Only to tell apart two buttons with one name."},"dryRun":{"type":"boolean","description":"Default true: only preview. false: press the button."}},"required":["dialog","button"]},"annotations":{"readOnlyHint":false,"destructiveHint":true,"idempotentHint":false}}
            """;
        using var document = JsonDocument.Parse(text);
        return document.RootElement.Clone();
    }

    /// <summary>
    /// The limits in the description (400 elements, depth 10) appear in the schema only as the
    /// depth maximum.
    /// </summary>
    private static JsonElement UiReadDefinition()
    {
        const string text = """
            {"name":"lormetra_ui_read","title":"Read what a Revit window shows","description":"Reads the user interface of a Revit window, a dialog or a Lormetra plugin window as a tree of elements through Windows UI Automation: kind (button, edit, text, list, pane and so on), name, automation id, whether it is disabled or checked. Use it to check what a plugin window really shows: text is more reliable than a screenshot. Without 'window' it lists the open windows of Revit (dialogs first) with their handles. With 'window' (title or handle) it reads that window; for the main window of Revit also pass 'root' (the name or automation id of a pane, for example Properties) or only its first 3 levels are read. With include 'values' it also reads what is typed in fields, but only in Lormetra plugin windows. Read-only: nothing is clicked, typed or changed. Password fields are never shown; ModelGuard windows are read without the names and values of their fields. At most 400 elements, depth 10. It works while a dialog blocks Revit.","inputSchema":{"type":"object","properties":{"window":{"type":["string","integer"],"description":"Title of the window, or its handle number, as the list shows it. Without it the windows are listed."},"root":{"type":"string","maxLength":200,"description":"Start from the element with this exact name or automation id (the first one found below the window)."},"depth":{"type":"integer","minimum":1,"maximum":10,"description":"How many levels to read, the window or root being the first. Default 6."},"include":{"type":"string","enum":["text","values"],"description":"'text' (default): names only. 'values': also the text in fields of Lormetra plugin windows."}}},"annotations":{"readOnlyHint":true,"destructiveHint":false,"idempotentHint":true}}
            """;
        using var document = JsonDocument.Parse(text);
        return document.RootElement.Clone();
    }

    /// <summary>
    /// Diagnostics stays without revitProcessId because it reports on every Revit and also answers
    /// when none is running.
    /// </summary>
    private static JsonElement DiagnosticsDefinition()
    {
        const string text = """
            {"name":"lormetra_diagnostics","title":"Diagnose the Lormetra connection","description":"Explains why Lormetra plugin tools do not answer: whether Revit is running, which Lormetra plugins answered in each Revit, which ones were refused and why (incompatible protocol version, access denied when Revit runs as administrator, no answer), plus recent warnings and errors from the Lormetra MCP logs and the log folder the user can send to support. Works without Revit. Read-only.","inputSchema":{"type":"object","properties":{}},"annotations":{"readOnlyHint":true,"destructiveHint":false,"idempotentHint":true}}
            """;
        using var document = JsonDocument.Parse(text);
        return document.RootElement.Clone();
    }
}
