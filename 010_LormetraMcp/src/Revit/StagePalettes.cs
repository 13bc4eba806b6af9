/*
 * Finds out whether a palette is shown in two steps. First it takes the palette's label from the
 * ribbon button that carries its command, then it scans this process's windows for a visible
 * control bar whose title matches that label. Set checks the current state and whether the command
 * can be posted. It then records the label and the wanted state with PaletteDriver under _gate,
 * and subscribes to Idling once, where the change is applied. _labels, _driver and _subscribed are
 * the shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using Lormetra.Mcp.Tools;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Shows and hides the Project Browser and the Properties palette
    /// (<see cref="StagePalette"/>) and tells whether they are on screen.
    /// </summary>
    internal sealed partial class StagePalettes
    {
        /// <summary>
        /// Guards _labels, _driver and _subscribed.
        /// </summary>
        private readonly object _gate = new object();
        private readonly PaletteDriver _driver = new PaletteDriver();
        /// <summary>
        /// Keeps the label that each Set call found, so that IsVisibleAsRecorded looks the palette
        /// up under the same title.
        /// </summary>
        private readonly Dictionary<StagePalette, string> _labels
            = new Dictionary<StagePalette, string>();
        /// <summary>
        /// Ensures the Idling handler is added only once, however many Set calls are made.
        /// </summary>
        private bool _subscribed;

        /// <summary>
        /// Whether the palette is on screen right now. <c>null</c> when no ribbon button
        /// names it.
        /// </summary>
        public static bool? IsVisible(StagePalette palette)
        {
            return IsVisible(palette, LabelOf(palette));
        }

        private static bool? IsVisible(StagePalette palette, string label)
        {
            // With no label the state is unknown, so null is returned rather than false.
            if (label == null) return null;

            var continues = palette == StagePalette.ProjectBrowser;
            var shown = false;
            // The visitor returns false at the first matching window, which stops the whole
            // enumeration.
            ForEachWindow(window =>
            {
                if (IsPaletteBar(window) && IsWindowVisible(window)
                    && PaletteTitle.Matches(label, TextOf(window), continues))
                {
                    shown = true;
                    return false;
                }

                return true;
            });
            return shown;
        }

        /// <summary>Whether the palette is on screen, looked up by the label the last request recorded.</summary>
        private bool? IsVisibleAsRecorded(StagePalette palette)
        {
            string label;
            // A palette that Set has never recorded yields null.
            return IsVisible(palette, _labels.TryGetValue(palette, out label) ? label : null);
        }

        /// <summary>
        /// Asks Revit to show or hide the palette. The change is applied during Idling; the
        /// result says whether it was scheduled, and the warnings say why not.
        /// </summary>
        public PaletteSetOutcome Set(UIApplication application, StagePalette palette, bool show,
            ICollection<string> warnings)
        {
            var name = palette == StagePalette.ProjectBrowser ? "Project Browser" : "Properties";
            var window = LabelOf(palette);
            var current = IsVisible(palette, window);

            // A missing label always makes current null too. Either way nothing is scheduled and a
            // warning is added.
            if (window == null || current == null)
            {
                warnings.Add("The " + name + " palette could not be found on screen, so it was left as it is.");
                return PaletteSetOutcome.Failed;
            }

            // For example, show is true and the palette is already visible: nothing is posted and
            // AlreadySet is returned.
            if (current == show)
            {
                return PaletteSetOutcome.AlreadySet;
            }

            var command = CommandOf(palette);
            // CanPostCommand is false while a dialog or a command is open. Posting at that point
            // would not take effect.
            if (command == null || !application.CanPostCommand(command))
            {
                warnings.Add("Revit cannot run the command that " + (show ? "shows" : "hides") + " the " + name
                    + " palette now (a dialog or a command is open).");
                return PaletteSetOutcome.Failed;
            }

            // _labels, _driver and _subscribed are updated together under the lock.
            lock (_gate)
            {
                _labels[palette] = window;
                _driver.Want(palette, show, DateTime.UtcNow);
                if (!_subscribed)
                {
                    application.Idling += OnIdling;
                    _subscribed = true;
                }
            }

            return PaletteSetOutcome.Scheduled;
        }

        private static RevitCommandId CommandOf(StagePalette palette)
        {
            return RevitCommandId.LookupPostableCommandId(
                palette == StagePalette.ProjectBrowser
                    ? PostableCommand.ProjectBrowser
                    : PostableCommand.Properties);
        }

        /// <summary>
        /// The title of the loaded button that runs this command: the ribbon is where the
        /// palette's name lives. <c>null</c> when no button in this Revit version carries
        /// the command.
        /// </summary>
        private static string LabelOf(StagePalette palette)
        {
            // These are the ribbon item ids of the buttons that toggle each palette.
            var commandId = palette == StagePalette.ProjectBrowser
                ? "ID_VIEW_PROJECTEXPLORER"
                : "ID_TOGGLE_PROPERTIES_PALETTE";

            var ribbon = ComponentManager.Ribbon;
            // With no ribbon loaded, no label can be found, so the palette's state becomes
            // unknown.
            if (ribbon == null) return null;

            foreach (var tab in ribbon.Tabs)
            {
                foreach (var panel in tab.Panels)
                {
                    if (panel.Source == null || panel.Source.Items == null) continue;
                    var found = FindLabel(panel.Source.Items, commandId, 0);
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The title of the item a command lives behind, searched through nested items down
        /// to <paramref name="depth"/> 6.
        /// </summary>
        private static string FindLabel(IEnumerable items, string commandId, int depth)
        {
            foreach (var item in items)
            {
                var ribbonItem = item as Autodesk.Windows.RibbonItem;
                if (ribbonItem == null) continue;

                // The id is compared exactly. An item with the right id but blank text is passed
                // over, and the search continues into its children.
                if (string.Equals(ribbonItem.Id, commandId, StringComparison.Ordinal)
                    && !string.IsNullOrWhiteSpace(ribbonItem.Text))
                {
                    return PaletteTitle.Normalize(ribbonItem.Text);
                }

                // Depth starts at 0 for a panel's items, so items at depths 0 to 6 are checked.
                // The children of an item at depth 6 are not searched.
                if (depth < 6)
                {
                    var children = Children(ribbonItem);
                    if (children != null)
                    {
                        var found = FindLabel(children, commandId, depth + 1);
                        if (found != null) return found;
                    }
                }
            }
            return null;
        }

        private static bool IsPaletteBar(IntPtr window)
        {
            // Only windows whose class name starts with this prefix are treated as palette bars.
            return ClassOf(window).StartsWith("Afx:ControlBar", StringComparison.Ordinal);
        }

        /// <summary>
        /// Every window of this process, top level and child, until <paramref name="visit"/>
        /// returns false.
        /// </summary>
        private static void ForEachWindow(Func<IntPtr, bool> visit)
        {
            // EnumWindows lists the top-level windows of every process, so windows owned by
            // another process are skipped.
            var processId = GetCurrentProcessId();
            var stop = false;
            EnumWindows((top, _) =>
            {
                uint owner;
                GetWindowThreadProcessId(top, out owner);
                if (owner != processId) return true;

                // EnumChildWindows also visits nested descendants. The stop flag carries a false
                // from the child callback out to the top-level callback, which then ends
                // EnumWindows.
                if (!visit(top)) { stop = true; return false; }
                EnumChildWindows(top, (child, __) =>
                {
                    if (!visit(child)) { stop = true; return false; }
                    return true;
                }, IntPtr.Zero);
                return !stop;
            }, IntPtr.Zero);
        }

        private delegate bool EnumWindowsProc(IntPtr window, IntPtr parameter);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr parameter);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback,
            IntPtr parameter);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr window, StringBuilder text, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr window, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr window);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentProcessId();

        private static string ClassOf(IntPtr window)
        {
            // Class names longer than the buffer are cut short. A short prefix such as
            // "Afx:ControlBar" still matches.
            var text = new StringBuilder(128);
            GetClassName(window, text, text.Capacity);
            return text.ToString();
        }

        private static string TextOf(IntPtr window)
        {
            // Titles longer than 256 characters are cut short before PaletteTitle.Matches compares
            // them.
            var text = new StringBuilder(256);
            GetWindowText(window, text, text.Capacity);
            return text.ToString();
        }
    }
}
