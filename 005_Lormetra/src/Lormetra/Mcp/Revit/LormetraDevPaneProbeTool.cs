/*
 * Probes how Revit shows the Project Browser and Properties palettes, driven by an action and a
 * target. Execute normalizes both and dispatches to a reading, hide/show, post or click step, each
 * appending plain text lines to one shared list. That list is returned both joined with newlines
 * and as a PaneProbeReport. Ribbon lookups walk the tabs, panels and nested items of the AdWindows
 * ribbon, matching by id or text, and the window listing enumerates the main window's child
 * windows through user32.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Serialization;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using Lormetra.Mcp.Diagnostics;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;
using RibbonItem = Autodesk.Windows.RibbonItem;
using RibbonPanel = Autodesk.Windows.RibbonPanel;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Development only. Looks at how Revit shows the Project Browser and the Properties palette: which DockablePane
/// the IDs map to, whether Hide/Show is accepted, and which ribbon items trigger it.
/// </summary>
internal sealed partial class LormetraDevPaneProbeTool : McpTool<DevPaneProbeArguments>
{
    /// <summary>
    /// Neither read-only nor idempotent is declared, because hide, show, post and click change what
    /// Revit shows on screen.
    /// </summary>
    public LormetraDevPaneProbeTool()
        : base(
            new ToolDefinition(
                "lormetra_dev_pane_probe",
                "Probe the Project Browser and Properties palettes",
                "Development only. action 'read' (default): reports how Revit shows the Project Browser and"
                    + " Properties palettes (DockablePane, ribbon toggle items under View, matching postable commands,"
                    + " child windows). 'hide' or 'show' with target projectBrowser or properties: tries"
                    + " DockablePane.Hide/Show. 'post' with target = a PostableCommand name: posts it. 'click'"
                    + " with target = id or text of a ribbon item: runs its command. Changes only what is on screen.",
                "{\"type\":\"object\",\"properties\":{\"action\":{\"type\":\"string\",\"enum\":[\"read\",\"hide\",\"show\",\"post\",\"click\"]},\"target\":{\"type\":\"string\"}}}",
                new ToolAnnotations(readOnly: false, destructive: false, idempotent: false)))
    {
    }

    protected override ToolCallResult Execute(DevPaneProbeArguments arguments, McpToolContext context)
    {
        RevitToolContext revitContext = (RevitToolContext)context;
        UIApplication application = revitContext.UiApplication;
        List<string> lines = new List<string>();
        // A missing action means 'read'; case and surrounding spaces are ignored, so " Hide "
        // selects hide.
        string action = (arguments.Action ?? "read").Trim().ToLowerInvariant();
        // An absent target becomes an empty string rather than null, so the steps below never
        // receive null.
        string target = arguments.Target?.Trim() ?? string.Empty;
        switch (action)
        {
            case "read":
                ReadAll(application, lines);
                break;
            case "hide":
            case "show":
                // The flag is true only for show.
                HideShow(application, action == "show", target, lines);
                break;
            case "post":
                Post(application, target, lines);
                break;
            case "click":
                Click(target, lines);
                break;
            default:
                // Any other action is a parameter error rather than a result line.
                throw new McpInvalidParamsException("Argument 'action' must be read, hide, show, post or click.");
        }

        return ToolCallResult.Structured(string.Join("\n", lines), new PaneProbeReport(lines));
    }

    /// <summary>
    /// Maps the two target names accepted by hide/show, in any case, to Revit's built-in pane ids;
    /// any other text gives null.
    /// </summary>
    private static DockablePaneId? PaneId(string target)
    {
        switch (target.ToLowerInvariant())
        {
            case "projectbrowser":
                return DockablePanes.BuiltInDockablePanes.ProjectBrowser;
            case "properties":
                return DockablePanes.BuiltInDockablePanes.PropertiesPalette;
            default:
                return null;
        }
    }

    private static void Post(UIApplication application, string target, List<string> lines)
    {
        // Parsing ignores case; text that does not parse as a PostableCommand is a parameter
        // error.
        if (!Enum.TryParse(target, true, out PostableCommand command))
        {
            throw new McpInvalidParamsException($"'{target}' is not a PostableCommand name.");
        }

        RevitCommandId id = RevitCommandId.LookupPostableCommandId(command);
        // The id and whether it can be posted are reported even when nothing ends up posted.
        lines.Add($"PostableCommand {command}: id={(id == null ? "none" : id.Name)}; CanPostCommand={id != null && application.CanPostCommand(id)}");
        if (id != null && application.CanPostCommand(id))
        {
            // PostCommand only queues the command, so its effect is visible only to a later call.
            application.PostCommand(id);
            lines.Add("posted; Revit runs it after this call has answered, so read the state with a second call");
        }
    }

    private static void Click(string target, List<string> lines)
    {
        // Clicking needs exactly one exact id or text match; none or several add a line and click
        // nothing, and the several case lists every matching path.
        List<ItemMatch> matches = FindItems(target, true);
        if (matches.Count == 0)
        {
            lines.Add($"no ribbon item with id or text '{target}'");
            return;
        }

        if (matches.Count > 1)
        {
            lines.Add($"{matches.Count} ribbon items match '{target}', not clicking: " + string.Join(" | ", matches.Select(f => f.Path)));
            return;
        }

        RibbonItem item = matches[0].Item;
        // Only command items carry a handler; CanExecute and Execute both receive the item itself
        // as their parameter.
        ICommand? handler = (item as RibbonCommandItem)?.CommandHandler;
        lines.Add($"item {matches[0].Path}: handler={(handler == null ? "none" : handler.GetType().Name)}; CanExecute={handler?.CanExecute(item)}");
        if (handler != null && handler.CanExecute(item))
        {
            handler.Execute(item);
            lines.Add("Execute() returned; read the state with a second call");
        }
    }

    private static void ReadCommands(UIApplication application, List<string> lines)
    {
        // Scans every PostableCommand name for fragments such as Browser or Dock and, for each
        // hit, reports its command id and whether it can be posted now.
        lines.Add("--- postable commands that look like the palettes");
        foreach (string name in Enum.GetNames(typeof(PostableCommand)))
        {
            if (name.IndexOf("Browser", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Propert", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Palette", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("UserInterface", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Dock", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The name comes from the enum itself, so Enum.Parse cannot fail here.
                RevitCommandId? id = RevitCommandId.LookupPostableCommandId((PostableCommand)Enum.Parse(typeof(PostableCommand), name));
                lines.Add($"  {name}: id={(id == null ? "none" : id.Name)}; CanPost={id != null && application.CanPostCommand(id)}");
            }
        }
    }

    private static void ReadRibbon(List<string> lines)
    {
        lines.Add("--- ribbon items that look like the palettes (any tab; path = tab / panel / item)");
        int shown = 0;
        // Three substring searches run in turn, so an item matching more than one term appears
        // more than once; the counter lets 40 items through and prints the marker in place of the
        // 41st.
        foreach (ItemMatch match in FindItems("Browser", false).Concat(FindItems("Properties", false)).Concat(FindItems("User Interface", false)))
        {
            if (shown++ >= 40)
            {
                lines.Add("  ... more left out");
                break;
            }

            lines.Add($"  {match.Path}: {match.Describe}");
        }
    }

    private static void ReadMembers(List<string> lines)
    {
        lines.Add("--- members of AdWindows ComponentManager that look like docking");
        // Lists only public static members of ComponentManager whose names mention Dock, Pane or
        // Palette, by member kind and name.
        foreach (MemberInfo member in typeof(ComponentManager).GetMembers(BindingFlags.Public | BindingFlags.Static))
        {
            if (member.Name.IndexOf("Dock", StringComparison.OrdinalIgnoreCase) >= 0
                || member.Name.IndexOf("Pane", StringComparison.OrdinalIgnoreCase) >= 0
                || member.Name.IndexOf("Palette", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                lines.Add($"  {member.MemberType} {member.Name}");
            }
        }
    }

    private static void ReadWindows(UIApplication application, List<string> lines)
    {
        lines.Add("--- child windows of the Revit main window (class | title | visible); only the first 80");
        ListChildWindows(application.MainWindowHandle, lines);
    }

    /// <summary>
    /// Collects matches across every tab and panel, with paths of the form "tab / panel / item";
    /// with no ribbon the list stays empty, and a panel without a source or items is skipped.
    /// </summary>
    private static List<ItemMatch> FindItems(string text, bool exact)
    {
        List<ItemMatch> found = new List<ItemMatch>();
        RibbonControl? ribbon = ComponentManager.Ribbon;
        if (ribbon == null)
        {
            return found;
        }

        foreach (RibbonTab tab in ribbon.Tabs)
        {
            foreach (RibbonPanel panel in tab.Panels)
            {
                if (panel.Source?.Items == null)
                {
                    continue;
                }

                foreach (RibbonItem item in panel.Source.Items)
                {
                    Walk(item, tab.Title + " / " + panel.Source.Title, text, exact, found, 0);
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Matches first, then descends: the depth check follows the match test, so items at depth 7,
    /// counted from the panel's items at 0, are still matched but their children are not searched.
    /// </summary>
    private static void Walk(RibbonItem item, string path, string text, bool exact, List<ItemMatch> found, int depth)
    {
        // The path segment falls back from text to id to the type name, so unnamed items still get
        // a readable path.
        string title = item.Text ?? item.Id ?? item.GetType().Name;
        string here = path + " / " + title;
        // Exact mode compares the whole id or text, ignoring case; otherwise a case-insensitive
        // substring of either is enough, so "Browser" also matches "Project Browser".
        bool match = exact ? string.Equals(item.Id, text, StringComparison.OrdinalIgnoreCase) || string.Equals(item.Text, text, StringComparison.OrdinalIgnoreCase) : (item.Text ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || (item.Id ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        if (match)
        {
            found.Add(new ItemMatch(item, here, Describe(item)));
        }

        if (depth > 6)
        {
            return;
        }

        // Children are read by property name through Property, so any item type with an enumerable
        // Items is searched; children that are not RibbonItem are skipped.
        System.Collections.IEnumerable? children = Property(item, "Items") as System.Collections.IEnumerable;
        if (children == null)
        {
            return;
        }

        foreach (object child in children)
        {
            if (child is RibbonItem childItem)
            {
                Walk(childItem, here, text, exact, found, depth + 1);
            }
        }
    }

    private sealed record ItemMatch(RibbonItem Item, string Path, string Describe);

    /// <summary>
    /// Builds one line such as "TypeName id=… enabled=True IsChecked=False handler=none"; each
    /// optional property appears only when Property returns a value for it.
    /// </summary>
    private static string Describe(RibbonItem item)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(item.GetType().Name).Append(" id=").Append(item.Id).Append(" enabled=").Append(item.IsEnabled);
        foreach (string name in new[] { "IsChecked", "IsActive", "IsVisible", "IsToolTipEnabled" })
        {
            object? value = Property(item, name);
            if (value != null)
            {
                builder.Append(' ').Append(name).Append('=').Append(value);
            }
        }

        builder.Append(" handler=").Append((item as RibbonCommandItem)?.CommandHandler?.GetType().Name ?? "none");
        return builder.ToString();
    }

#pragma warning disable SYSLIB1054
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(IntPtr handle, StringBuilder text, int maxCount);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(IntPtr handle, StringBuilder text, int maxCount);

    [DllImport("user32.dll")]
    private static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback, IntPtr parameter);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr handle);

    /// <summary>
    /// EnumChildWindows visits all descendants of the main window, not only direct children, and
    /// calls the delegate synchronously, so the local delegate stays alive for the whole walk.
    /// </summary>
    private static void ListChildWindows(IntPtr main, List<string> lines)
    {
        int shown = 0;
        int total = 0;
        EnumWindowsProc take = (handle, _) =>
        {
            // Every window is counted but only the first 80 are described; returning true keeps
            // the enumeration going, so the total stays complete.
            total++;
            if (shown < 80)
            {
                // Names longer than the buffers allow, 127 and 159 characters, are cut off.
                StringBuilder name = new StringBuilder(128);
                StringBuilder title = new StringBuilder(160);
                GetClassName(handle, name, name.Capacity);
                GetWindowText(handle, title, title.Capacity);
                lines.Add($"  {name} | {title} | {(IsWindowVisible(handle) ? "visible" : "hidden")}");
                shown++;
            }

            return true;
        };
        EnumChildWindows(main, take, IntPtr.Zero);
        lines.Add($"  child windows in total: {total}");
    }

    /// <summary>
    /// Signature of the EnumChildWindows callback; returning false would stop the enumeration.
    /// </summary>
    private delegate bool EnumWindowsProc(IntPtr handle, IntPtr parameter);
#pragma warning restore SYSLIB1054
}
