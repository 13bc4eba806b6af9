/*
 * Probes how Revit shows the Project Browser and Properties palettes and tries to change that.
 * Execute normalizes the action and target and sends them to one handler. Each handler appends
 * lines to a shared list, returned both as newline-joined text and as the structured report.
 * Reading combines the dockable-pane API, postable command lookups, a reflective walk of the
 * ribbon through the AdWindows ComponentManager, and Win32 enumeration of child windows, each
 * section guarded so that one failure does not end the report. The same ribbon walk serves reading
 * by substring and clicking by exact id or text.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Serialization;
using System.Windows.Input;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.DockablePanes;
using Autodesk.Windows;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;
using RibbonItem = Autodesk.Windows.RibbonItem;
using RibbonPanel = Autodesk.Windows.RibbonPanel;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Development only: takes the state of the Project Browser and the Properties palette apart. Read
/// what Revit shows - the dockable panes and whether they are in one, the toggle items under
/// View, Window and the User Interface drop-down, the ids of the postable commands that look
/// right, and the child windows - then try hiding and showing one of them. Every answer is
/// reported.
/// </summary>
internal sealed class LormetraDevPaneProbeTool : McpTool<DevPaneProbeArguments>
{
    public LormetraDevPaneProbeTool()
        : base(
            new ToolDefinition(
                "lormetra_dev_pane_probe",
                "Probe the Project Browser and Properties palettes",
                "Development only. action 'read' (default): reports how Revit shows the "
                + "Project Browser and Properties palettes (DockablePane, ribbon toggle items "
                + "under View, matching postable commands, child windows). 'hide' or 'show' with "
                + "target projectBrowser or properties: tries DockablePane.Hide/Show. 'post' "
                + "with target = a PostableCommand name: posts it. 'click' with target = id or "
                + "text of a ribbon item: runs its command. Changes only what is on screen.",
                "{\"type\":\"object\",\"properties\":{\"action\":{\"type\":\"string\",\"enum\":"
                    + "[\"read\",\"hide\",\"show\",\"post\",\"click\"]},\"target\":{\"type\":"
                    + "\"string\"}}}",
                new ToolAnnotations(ReadOnlyHint: false, DestructiveHint: false, IdempotentHint: false),
                outputSchema: null,
                developmentOnly: true))
    {
    }

    protected override ToolCallResult Execute(DevPaneProbeArguments arguments, McpToolContext context)
    {
        UIApplication application = ((RevitToolContext)context).UiApplication;
        List<string> lines = [];
        // A missing action means 'read', and case and surrounding spaces are ignored, so ' Hide '
        // selects hide; a missing target becomes empty.
        string action = (arguments.Action ?? "read").Trim().ToLowerInvariant();
        string target = arguments.Target?.Trim() ?? string.Empty;

        switch (action)
        {
            case "read":
                ReadAll(application, lines);
                break;
            case "hide":
            case "show":
                HideShow(application, show: action == "show", target, lines);
                break;
            case "post":
                Post(application, target, lines);
                break;
            case "click":
                Click(target, lines);
                break;
            // An unknown action throws before any handler runs, so nothing is read or changed.
            default:
                throw new McpInvalidParamsException(
                    "Argument 'action' must be read, hide, show, post or click.");
        }

        string text = string.Join("\n", lines);
        return ToolCallResult.Structured(text, new PaneProbeReport(lines));
    }

    /// <summary>
    /// Matches the target ignoring case, so 'ProjectBrowser' names the browser; any other text
    /// gives null, which HideShow turns into an invalid-params error.
    /// </summary>
    private static DockablePaneId? PaneId(string target) => target.ToLowerInvariant() switch
    {
        "projectbrowser" => BuiltInDockablePanes.ProjectBrowser,
        "properties" => BuiltInDockablePanes.PropertiesPalette,
        _ => null,
    };

    /// <summary>
    /// Records IsShown before and after, so the report shows whether Hide or Show took effect;
    /// Revit application errors and InvalidOperationException become a line, while other exceptions
    /// end the call.
    /// </summary>
    private static void HideShow(
        UIApplication application, bool show, string target, List<string> lines)
    {
        DockablePaneId id = PaneId(target)
            ?? throw new McpInvalidParamsException(
                "Argument 'target' must be projectBrowser or properties.");

        try
        {
            DockablePane pane = application.GetDockablePane(id);
            lines.Add($"{target}: IsShown before={pane.IsShown()}");
            if (show)
            {
                pane.Show();
            }
            else
            {
                pane.Hide();
            }

            lines.Add($"{target}: {(show ? "Show" : "Hide")}() returned without an exception; "
                + $"IsShown after={pane.IsShown()}");
        }
        catch (Exception ex) when (ex is Autodesk.Revit.Exceptions.ApplicationException or InvalidOperationException)
        {
            lines.Add($"{target}: {(show ? "Show" : "Hide")}() threw "
                + $"{ex.GetType().Name}: {ex.Message}");
        }
    }

    private static void Post(UIApplication application, string target, List<string> lines)
    {
        // The name is matched against PostableCommand ignoring case; a failure is an
        // invalid-params error, not a report line.
        if (!Enum.TryParse(target, ignoreCase: true, out PostableCommand command))
        {
            throw new McpInvalidParamsException(
                $"'{target}' is not a PostableCommand name.");
        }

        // The lookup may give null; the command is posted only when an id exists and Revit says it
        // can be posted, otherwise only this line is reported.
        RevitCommandId? id = RevitCommandId.LookupPostableCommandId(command);
        lines.Add($"PostableCommand {command}: id={id?.Name ?? "none"}; "
            + $"CanPostCommand={id is not null && application.CanPostCommand(id)}");
        if (id is not null && application.CanPostCommand(id))
        {
            application.PostCommand(id);
            lines.Add("posted; Revit runs it after this call has answered, so read the "
                + "state with a second call");
        }
    }

    private static void Click(string target, List<string> lines)
    {
        // Only exact, case-insensitive matches on id or text count, and nothing is pressed unless
        // exactly one item matches, so an ambiguous label only lists its candidates.
        List<ItemMatch> found = FindItems(target, exact: true);
        if (found.Count == 0)
        {
            lines.Add($"no ribbon item with id or text '{target}'");
            return;
        }

        if (found.Count > 1)
        {
            lines.Add($"{found.Count} ribbon items match '{target}', not clicking: "
                + string.Join(" | ", found.Select(f => f.Path)));
            return;
        }

        RibbonItem item = found[0].Item;
        // Only a RibbonCommandItem carries a handler; for any other item the line shows 'none' and
        // an empty CanExecute, since a null bool interpolates as empty, and nothing runs.
        ICommand? command = (item as RibbonCommandItem)?.CommandHandler;
        lines.Add($"item {found[0].Path}: handler={command?.GetType().Name ?? "none"}; "
            + $"CanExecute={command?.CanExecute(item)}");
        if (command is not null && command.CanExecute(item))
        {
            // The command belongs to the ribbon button being pressed, so it is called with that
            // button as its parameter the way WPF would.
            command.Execute(item);
            lines.Add("Execute() returned; read the state with a second call");
        }
    }

    /// <summary>
    /// Each pane is read in its own try, so one failing lookup still reports the other; the four
    /// sections below run in order, each under Guard.
    /// </summary>
    private static void ReadAll(UIApplication application, List<string> lines)
    {
        foreach ((string name, DockablePaneId id) in new[]
        {
            ("projectBrowser", BuiltInDockablePanes.ProjectBrowser),
            ("properties", BuiltInDockablePanes.PropertiesPalette),
        })
        {
            try
            {
                lines.Add($"DockablePane {name}: "
                    + $"IsShown={application.GetDockablePane(id).IsShown()}");
            }
            catch (Exception ex) when (ex is Autodesk.Revit.Exceptions.ApplicationException or InvalidOperationException)
            {
                lines.Add($"DockablePane {name}: threw {ex.GetType().Name}: {ex.Message}");
            }
        }

        Guard(lines, "postable commands", () => ReadCommands(application, lines));
        Guard(lines, "ribbon items", () => ReadRibbon(lines));
        Guard(lines, "ComponentManager members", () => ReadMembers(lines));
        Guard(lines, "child windows", () => ReadWindows(application, lines));
    }

    /// <summary>
    /// Any exception but OutOfMemoryException becomes a 'failed' line; lines the section added
    /// before failing stay in the report.
    /// </summary>
    private static void Guard(List<string> lines, string section, Action read)
    {
        try
        {
            read();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            lines.Add($"--- {section} failed: {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Scans every PostableCommand name, keeps those containing any of the five fragments ignoring
    /// case, and reports each one's id and whether it can be posted.
    /// </summary>
    private static void ReadCommands(UIApplication application, List<string> lines)
    {
        lines.Add("--- postable commands that look like the palettes");
        foreach (string name in Enum.GetNames(typeof(PostableCommand)))
        {
            bool interesting = name.IndexOf("Browser", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Propert", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Palette", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("UserInterface", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Dock", StringComparison.OrdinalIgnoreCase) >= 0;
            if (!interesting)
            {
                continue;
            }

            PostableCommand command = (PostableCommand)Enum.Parse(typeof(PostableCommand), name);
            RevitCommandId? id = RevitCommandId.LookupPostableCommandId(command);
            lines.Add($"  {name}: id={id?.Name ?? "none"}; "
                + $"CanPost={id is not null && application.CanPostCommand(id)}");
        }
    }

    private static void ReadRibbon(List<string> lines)
    {
        lines.Add("--- ribbon items that look like the palettes (any tab; path = tab / panel / item)");
        int shown = 0;

        // Three substring searches are chained, so an item whose text or id holds two of the terms
        // is listed once per term.
        foreach (ItemMatch item in FindItems("Browser", exact: false)
            .Concat(FindItems("Properties", exact: false))
            .Concat(FindItems("User Interface", exact: false)))
        {
            // The post-increment lets matches 1 to 40 through; the 41st sees shown = 40, adds the
            // note and stops, so exactly 40 matches end without the note.
            if (shown++ >= 40)
            {
                lines.Add("  ... more left out");
                break;
            }

            lines.Add("  " + item.Path + ": " + item.Describe);
        }
    }

    private static void ReadMembers(List<string> lines)
    {
        lines.Add("--- members of AdWindows ComponentManager that look like docking");
        // Lists only the kind and name of public static members whose names hold one of the three
        // fragments; no value is read.
        foreach (MemberInfo member in typeof(ComponentManager)
            .GetMembers(BindingFlags.Public | BindingFlags.Static))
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
    /// Path is 'tab / panel / item' with one more segment per nesting level, and Describe is taken
    /// at the moment the item matches.
    /// </summary>
    private sealed record ItemMatch(RibbonItem Item, string Path, string Describe);

    private static List<ItemMatch> FindItems(string text, bool exact)
    {
        List<ItemMatch> found = [];
        // Without a ribbon the search returns an empty list, which Click reports as no match.
        RibbonControl? ribbon = ComponentManager.Ribbon;
        if (ribbon is null)
        {
            return found;
        }

        foreach (RibbonTab tab in ribbon.Tabs)
        {
            foreach (RibbonPanel panel in tab.Panels)
            {
                if (panel.Source?.Items is null)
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

    private static void Walk(
        RibbonItem item, string path, string text, bool exact, List<ItemMatch> found, int depth)
    {
        // The path segment falls back from Text to Id to the type name, so an item without either
        // still gets a readable segment.
        string name = item.Text ?? item.Id ?? item.GetType().Name;
        string here = path + " / " + name;
        // Exact mode needs id or text to be equal ignoring case; substring mode looks for the text
        // inside either, with a missing value read as empty.
        bool match = exact
            ? string.Equals(item.Id, text, StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Text, text, StringComparison.OrdinalIgnoreCase)
            : (item.Text ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.Id ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;

        // A matching item is still descended, so a parent and one of its children can both be
        // found.
        if (match)
        {
            found.Add(new ItemMatch(item, here, Describe(item)));
        }

        // Top-level items are depth 0; items at depth 7 are still matched but not descended, so at
        // most eight levels are searched.
        if (depth > 6)
        {
            return;
        }

        // Buttons on a split or a combo are their own items, hidden under the top one.
        IEnumerable? children = Property(item, "Items") as IEnumerable;
        // Items is read by reflection, so any item type with such a property is descended; no
        // property, or a value that is not enumerable, ends the walk here.
        if (children is null)
        {
            return;
        }

        foreach (object? child in children)
        {
            if (child is RibbonItem inner)
            {
                Walk(inner, here, text, exact, found, depth + 1);
            }
        }
    }

    /// <summary>
    /// Takes the first public property of this name that is not an indexer and returns its value; a
    /// missing property gives null, and so does any exception but OutOfMemoryException, including
    /// one thrown by the getter.
    /// </summary>
    private static object? Property(object target, string name)
    {
        try
        {
            return target.GetType().GetProperties()
                .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0)
                ?.GetValue(target);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>
    /// Always writes type, id and enabled state, adds each of the four optional properties only
    /// when the item has it with a non-null value, and ends with the handler type or 'none'.
    /// </summary>
    private static string Describe(RibbonItem item)
    {
        StringBuilder description = new();
        _ = description.Append(item.GetType().Name).Append(" id=").Append(item.Id)
            .Append(" enabled=").Append(item.IsEnabled);
        foreach (string name in new[] { "IsChecked", "IsActive", "IsVisible", "IsToolTipEnabled" })
        {
            object? value = Property(item, name);
            if (value is not null)
            {
                _ = description.Append(' ').Append(name).Append('=').Append(value);
            }
        }

        _ = description.Append(" handler=")
            .Append((item as RibbonCommandItem)?.CommandHandler?.GetType().Name ?? "none");
        return description.ToString();
    }

    /// <summary>
    /// Callback for EnumChildWindows; returning true asks Win32 to go on enumerating.
    /// </summary>
    private delegate bool EnumWindowsProc(IntPtr handle, IntPtr parameter);

    [DllImport("user32.dll")]
    private static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback, IntPtr parameter);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(IntPtr handle, StringBuilder text, int maxCount);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(IntPtr handle, StringBuilder text, int maxCount);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr handle);

    /// <summary>
    /// EnumChildWindows also visits children of child windows, so total counts every descendant,
    /// while only the first 80 get a line; class names and titles longer than the 128 and 160
    /// character buffers come out cut short.
    /// </summary>
    private static void ListChildWindows(IntPtr main, List<string> lines)
    {
        int shown = 0;
        int total = 0;
        _ = EnumChildWindows(main, (handle, _) =>
        {
            total++;
            if (shown < 80)
            {
                StringBuilder klass = new(128);
                StringBuilder title = new(160);
                _ = GetClassName(handle, klass, klass.Capacity);
                _ = GetWindowText(handle, title, title.Capacity);
                lines.Add($"  {klass} | {title} | {(IsWindowVisible(handle) ? "visible" : "hidden")}");
                shown++;
            }

            // Returning true even past 80 keeps the enumeration going, which the total count
            // needs.
            return true;
        }, IntPtr.Zero);
        lines.Add($"  child windows in total: {total}");
    }
}
