/*
 * Turns the UI Automation tree under a window into UiNode objects. Read gets the window's element
 * and a condition matching every element, and may move the start to the element that Find locates.
 * It then builds the tree through Node, which recurses through Children. One Walk object is shared
 * by the whole recursion, counting elements and keeping the reason the tree was cut, so the limits
 * hold across all branches together. COM failures become a DialogUiException carrying the HRESULT.
 */
using System.Runtime.InteropServices;
using Lormetra.Mcp.Adapter.Dialogs;
using Lormetra.Mcp.Adapter.Screenshots;

namespace Lormetra.Mcp.Adapter.UiRead;

/// <summary>
/// Reads a window's element tree through Windows UI Automation, within the depth and element
/// budget of the options. Windows only; elsewhere creating the automation object fails.
/// </summary>
internal sealed class UiaTreeReader : IUiTreeReader
{
    /// <summary>How many elements a search for 'root' may look at.</summary>
    private const int MaxSearch = 3000;

    private const int IsPasswordPropertyId = 30019;

    public UiTree Read(ScreenWindow window, UiReadOptions options)
    {
        try
        {
            var automation = UiaInterop.CreateAutomation();
            UiaInterop.Check(automation.ElementFromHandle(new IntPtr(window.Handle), out var element));
            UiaInterop.Check(automation.CreateTrueCondition(out var all));
            var processId = UiaInterop.Property<int>(element, UiaInterop.UIA_ProcessIdPropertyId, 0);
            var walk = new Walk(all, options);
            if (options.Root is { } root)
            {
                var (found, searchCut) = Find(element, root, all);
                // When root is not found the tree is null; the cut flag tells whether the search
                // stopped at MaxSearch rather than running out of elements.
                if (found is null) return new UiTree(processId, null, 0, searchCut, searchCut ? $"searched {MaxSearch} elements" : null);
                element = found;
            }
            var tree = Node(element, 1, walk);
            return new UiTree(processId, tree, walk.Count, walk.Reason is not null, walk.Reason);
        }
        catch (COMException ex)
        {
            throw new DialogUiException($"Windows UI Automation could not read the window (error 0x{ex.HResult:X8}).", ex);
        }
    }

    /// <summary>Breadth first, so the element nearest the window wins.</summary>
    private static (UiaInterop.IUIAutomationElement? Found, bool Cut) Find(UiaInterop.IUIAutomationElement start, string root,
        UiaInterop.IUIAutomationCondition all)
    {
        // The queue starts with the children, so the window element itself can never match root.
        var queue = new Queue<UiaInterop.IUIAutomationElement>(Children(start, all));
        var seen = 0;
        while (queue.Count > 0)
        {
            // Counts elements taken from the queue; the dequeue after the MaxSearch-th ends the
            // search as cut, before that element is compared.
            if (++seen > MaxSearch) return (null, true);
            var element = queue.Dequeue();
            // A match is exact and case-sensitive on either the Name or the AutomationId.
            if (UiaInterop.Property(element, UiaInterop.UIA_NamePropertyId, "") == root
                || UiaInterop.Property(element, UiaInterop.UIA_AutomationIdPropertyId, "") == root)
                return (element, false);
            foreach (var child in Children(element, all)) queue.Enqueue(child);
        }
        return (null, false);
    }

    private static UiNode Node(UiaInterop.IUIAutomationElement element, int level, Walk walk)
    {
        // Counted before its children are read, so Count covers every node built, the start
        // element included.
        walk.Count++;
        var type = UiaInterop.Property(element, UiaInterop.UIA_ControlTypePropertyId, 0);
        var kind = UiReadRules.KindOf(type);
        var name = UiaInterop.Property(element, UiaInterop.UIA_NamePropertyId, "");
        bool? isChecked = kind is "checkbox" or "radio"
            ? UiaInterop.Property(element, UiaInterop.UIA_ToggleToggleStatePropertyId, -1) switch
            {
                UiaInterop.UIA_ToggleStateOff => false,
                UiaInterop.UIA_ToggleStateOn => true,
                _ => null,
            }
            : null;
        var children = new List<UiNode>();
        if (!UiReadRules.IsLeaf(type))
        {
            var below = Children(element, walk.All);
            // Example with Depth 2: the start element is level 1 and its children are level 2;
            // their children are not read, and the reason becomes 'depth 2 reached'. The ??= keeps
            // an earlier reason.
            if (below.Count > 0 && level >= walk.Options.Depth) walk.Reason ??= $"depth {walk.Options.Depth} reached";
            else
                foreach (var child in below)
                {
                    // Checked before each child, so the tree stops at MaxNodes. The break ends
                    // only this level, but each enclosing loop meets the same check and stops too.
                    // This reason overwrites a depth reason.
                    if (walk.Count >= walk.Options.MaxNodes)
                    {
                        walk.Reason = $"more than {walk.Options.MaxNodes} elements";
                        break;
                    }
                    children.Add(Node(child, level + 1, walk));
                }
        }
        // Names longer than the limit for their kind are cut to that length; values are read only
        // when the options ask for them.
        return new UiNode(kind,
            name.Length <= UiReadRules.MaxNameLength(kind) ? name : name[..UiReadRules.MaxNameLength(kind)],
            UiaInterop.Property(element, UiaInterop.UIA_AutomationIdPropertyId, ""),
            UiaInterop.Property(element, UiaInterop.UIA_ClassNamePropertyId, ""),
            UiaInterop.Property(element, UiaInterop.UIA_IsEnabledPropertyId, true),
            UiaInterop.Property(element, UiaInterop.UIA_IsOffscreenPropertyId, false),
            isChecked,
            walk.Options.ReadValues ? UiaInterop.Property<string?>(element, UiaInterop.UIA_ValueValuePropertyId, null) : null,
            UiaInterop.Property(element, IsPasswordPropertyId, false),
            children);
    }

    private static List<UiaInterop.IUIAutomationElement> Children(UiaInterop.IUIAutomationElement parent, UiaInterop.IUIAutomationCondition all)
    {
        var result = new List<UiaInterop.IUIAutomationElement>();
        // A failed FindAll or length read gives no children instead of an error, and elements that
        // fail GetElement are skipped.
        if (parent.FindAll(UiaInterop.TreeScope_Children, all, out var found) < 0 || found.get_Length(out var length) < 0) return result;
        for (var i = 0; i < length; i++)
            if (found.GetElement(i, out var child) >= 0) result.Add(child);
        return result;
    }

    private sealed class Walk(UiaInterop.IUIAutomationCondition all, UiReadOptions options)
    {
        public UiaInterop.IUIAutomationCondition All { get; } = all;
        public UiReadOptions Options { get; } = options;
        public int Count { get; set; }
        public string? Reason { get; set; }
    }
}
