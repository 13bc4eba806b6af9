using System;
using System.Linq;
using Autodesk.Windows;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// WPF-side helpers that find and position an already-created Agent Mode panel
    /// inside its ribbon tab.
    /// </summary>
    internal static class AgentModeRibbon
    {
        /// <summary>The panel whose Source title matches, or null while the ribbon
        /// is not wired yet. Nothing is created here.</summary>
        public static RibbonPanel Find(string title, McpLogger log)
        {
            try
            {
                RibbonControl ribbon = ComponentManager.Ribbon;
                // Null while Revit is still building its ribbon; callers treat that as not found.
                if (ribbon == null) return null;

                foreach (RibbonTab tab in ribbon.Tabs)
                    foreach (RibbonPanel ribbonPanel in tab.Panels)
                        if (ribbonPanel.Source?.Title == title) return ribbonPanel;
            }
            catch (Exception ex)
            {
                log.Warning("AgentModePanel", "Agent Mode panel not found in the ribbon model, it stays where it was created: {Message}", ex.Message);
            }
            return null;
        }

        /// <summary>Moves the panel to the far left of its tab on a Lormetra tab, otherwise in
        /// front of the first other Lormetra panel of that tab. Never throws: moving a panel is a
        /// convenience and must not break setup.</summary>
        public static void MoveFirst(RibbonPanel panel, bool lormetraTab, McpLogger log)
        {
            if (panel == null) return;
            try
            {
                RibbonControl ribbon = ComponentManager.Ribbon;
                // Matched by reference, so only the tab that holds this exact panel object is
                // used.
                RibbonTab tab = ribbon?.Tabs.FirstOrDefault(t => t.Panels.Contains(panel));
                if (tab == null)
                {
                    log.Warning("AgentModePanel", "Tab of the Agent Mode panel not found, the panel stays where it was created");
                    return;
                }

                int current = tab.Panels.IndexOf(panel);
                // On a Lormetra tab the target is position 0; elsewhere it is the first other panel
                // whose Source id contains "Lormetra.".
                int firstLormetraPanel = lormetraTab ? 0 : FirstOtherLormetraPanel(tab, panel);
                // A panel already at or in front of its target is left alone; -1 means no other
                // Lormetra panel is on the tab.
                if (firstLormetraPanel < 0 || firstLormetraPanel >= current) return;

                tab.Panels.Remove(panel);
                tab.Panels.Insert(firstLormetraPanel, panel);
                // Positions are logged counting from 1, e.g. index 3 to 0 shows as "from 4 to 1".
                log.Info("AgentModePanel", "Agent Mode panel moved from place {From} to {To} on tab {Tab}", current + 1, firstLormetraPanel + 1, tab.Id);
            }
            catch (Exception ex)
            {
                log.Warning("AgentModePanel", "Agent Mode panel could not be moved, it stays where it was created: {Message}", ex.Message);
            }
        }

        private static int FirstOtherLormetraPanel(RibbonTab tab, RibbonPanel own)
        {
            for (int i = 0; i < tab.Panels.Count; i++)
            {
                RibbonPanel p = tab.Panels[i];
                // A panel with no Source id counts as an empty id and never matches.
                if (!ReferenceEquals(p, own) && (p.Source?.Id ?? "").IndexOf("Lormetra.", StringComparison.Ordinal) >= 0) return i;
            }
            return -1;
        }
    }
}
