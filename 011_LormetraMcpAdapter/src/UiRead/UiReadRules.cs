using Lormetra.Mcp.Adapter.Dialogs;
using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>
/// UI Automation control types, named, and which windows may show what.
/// </summary>
internal static class UiReadRules
{
    /// <summary>The Title Bar control type.</summary>
    public const int TitleBarType = 50037;

    /// <summary>
    /// Maps UI Automation control type ids to short names; an id not listed reads as "control".
    /// </summary>
    private static readonly Dictionary<int, string> Kinds = new()
    {
        [50000] = "button",
        [50001] = "calendar",
        [50002] = "checkbox",
        [50003] = "combo",
        [50004] = "edit",
        [50005] = "link",
        [50006] = "image",
        [50007] = "listItem",
        [50008] = "list",
        [50009] = "menu",
        [50010] = "menuBar",
        [50011] = "menuItem",
        [50012] = "progress",
        [50013] = "radio",
        [50014] = "scrollBar",
        [50015] = "slider",
        [50016] = "spinner",
        [50017] = "statusBar",
        [50018] = "tab",
        [50019] = "tabItem",
        [50020] = "text",
        [50021] = "toolBar",
        [50022] = "toolTip",
        [50023] = "tree",
        [50024] = "treeItem",
        [50025] = "custom",
        [50026] = "group",
        [50027] = "thumb",
        [50028] = "dataGrid",
        [50029] = "dataItem",
        [50030] = "document",
        [50031] = "splitButton",
        [50032] = "window",
        [50033] = "pane",
        [50034] = "header",
        [50035] = "headerItem",
        [50036] = "table",
        [50037] = "titleBar",
        [50038] = "separator",
    };

    /// <summary>Control types read as leaves: their children are not read.</summary>
    private static readonly HashSet<int> Leaves =
    [
        50000, // button
        50002, // checkbox
        50003, // combo
        50004, // edit
        50005, // link
        50006, // image
        50012, // progress
        50013, // radio
        50014, // scrollBar
        50015, // slider
        50016, // spinner
        50020, // text
        50027, // thumb
        50038, // separator
    ];

    /// <summary>
    /// Unknown control types fall back to "control" rather than failing.
    /// </summary>
    public static string KindOf(int controlType) =>
        Kinds.TryGetValue(controlType, out var kind) ? kind : "control";

    public static bool IsLeaf(int controlType) => Leaves.Contains(controlType);

    /// <summary>
    /// Only edit and combo count as fields, so these alone lose their names in ModelGuard windows.
    /// </summary>
    public static bool IsField(string kind) => kind is "edit" or "combo";

    /// <summary>
    /// The longest name kept for an element of the kind: text and document elements, whose
    /// names carry their content, keep more than the rest.
    /// </summary>
    public static int MaxNameLength(string kind) => kind is "text" or "document" ? 2000 : 300;

    /// <summary>
    /// Checked in order: the main window wins over ModelGuard, and ModelGuard wins over plugin, so
    /// a window matching several rules gets the first.
    /// </summary>
    public static UiWindowAccess Access(ScreenWindow window, bool isMain)
    {
        if (isMain)
        {
            // The main window allows no values and keeps field names.
            return new UiWindowAccess("main", false, false);
        }
        if (DialogGuard.IsModelGuard(window))
        {
            // ModelGuard hides field names and allows no values.
            return new UiWindowAccess("modelguard", false, true);
        }
        // Only plugin windows that are not ModelGuard may show field values; other dialogs show
        // none.
        return DialogGuard.IsLormetraPluginWindow(window)
            ? new UiWindowAccess("plugin", true, false)
            : new UiWindowAccess("dialog", false, false);
    }
}
