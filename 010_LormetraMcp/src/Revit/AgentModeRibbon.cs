using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Connect;
using Lormetra.Mcp.Logging;
using Autodesk.Windows;
using RibbonPanel = Autodesk.Windows.RibbonPanel;
using RibbonTab = Autodesk.Windows.RibbonTab;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Основа команды кнопки Agent Mode: обычный щелчок переключает режим, щелчок с Shift
/// открывает окно настроек.
/// </summary>
[Transaction(TransactionMode.ReadOnly)]
public abstract class AgentModeCommandBase : IExternalCommand
{
    /// <summary>Контроллер той же функциональной производной, что и кнопка.</summary>
    protected abstract AgentModeController? Controller { get; }

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var controller = Controller;
        if (controller is null)
            return Result.Succeeded;
        // The Shift state is read at the moment the command runs, not when the button was pressed.
        if (AgentModeClick.For(KeyboardState.IsShiftDown()) == AgentModeClickAction.OpenSettings)
            controller.OpenSettings(commandData.Application.MainWindowHandle);
        else
            controller.Toggle();
        // Succeeded even without a controller, so Revit shows no failure dialog for a button whose
        // plugin did not finish starting.
        return Result.Succeeded;
    }
}

/// <summary>
/// Допуск команд кнопки — они доступны всегда.
/// </summary>
public abstract class AgentModeAvailabilityBase : IExternalCommandAvailability
{
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) => true;
}

/// <summary>
/// Основа команды, открывающей окно настроек и журнала.
/// </summary>
[Transaction(TransactionMode.ReadOnly)]
public abstract class AgentModeSettingsCommandBase : IExternalCommand
{
    protected abstract AgentModeController? Controller { get; }

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        Controller?.OpenSettings(commandData.Application.MainWindowHandle);
        return Result.Succeeded;
    }
}

/// <summary>
/// Поиск панели по заголовку для Agent Mode и перенос её в начало вкладки — через модель ленты.
/// </summary>
internal static class AgentModeRibbon
{
    /// <summary>
    /// Titles are compared exactly and the first match across all tabs wins, so two panels with the
    /// same title resolve to the earliest one.
    /// </summary>
    public static RibbonPanel? Find(string title, McpLogger log)
    {
        try
        {
            var ribbon = ComponentManager.Ribbon;
            if (ribbon is null)
                return null;
            foreach (var tab in ribbon.Tabs)
                foreach (var panel in tab.Panels)
                    if (panel.Source?.Title == title)
                        return panel;
        }
        catch (Exception e)
        {
            log.Warning("AgentModePanel",
                "Agent Mode panel not found in the ribbon model, it stays where it was created: {Message}",
                e.Message);
        }
        return null;
    }

    /// <summary>
    /// Ставит панель первой на своей вкладке Lormetra; на чужой вкладке — перед первой
    /// другой панелью Lormetra.
    /// </summary>
    public static void MoveFirst(RibbonPanel panel, bool lormetraTab, McpLogger log)
    {
        if (panel is null)
            return;
        try
        {
            // The tab is found by panel membership, not by name, since the panel may sit on
            // another plugin's tab.
            var tab = ComponentManager.Ribbon?.Tabs
                .FirstOrDefault(t => t.Panels.Contains(panel));
            if (tab is null)
            {
                log.Warning("AgentModePanel",
                    "Tab of the Agent Mode panel not found, the panel stays where it was created");
                return;
            }
            var index = tab.Panels.IndexOf(panel);
            var target = lormetraTab ? 0 : FirstOtherLormetraPanel(tab, panel);
            // Only moves forward: a panel already at or before the target stays put, and -1 means
            // no other Lormetra panel is on the tab.
            if (target < 0 || target >= index)
                return;
            // Removing first does not shift the target, because the target is always before the
            // panel's old index.
            tab.Panels.Remove(panel);
            tab.Panels.Insert(target, panel);
            log.Info("AgentModePanel",
                "Agent Mode panel moved from place {From} to {To} on tab {Tab}",
                index + 1, target + 1, tab.Id);
        }
        catch (Exception e)
        {
            log.Warning("AgentModePanel",
                "Agent Mode panel could not be moved, it stays where it was created: {Message}",
                e.Message);
        }
    }

    /// <summary>
    /// Ищем в котором месте следующая панель,
    /// с идентификатором Lormetra.* Если не находит, то -1.
    /// </summary>
    private static int FirstOtherLormetraPanel(RibbonTab tab, RibbonPanel own)
    {
        for (var i = 0; i < tab.Panels.Count; i++)
        {
            var candidate = tab.Panels[i];
            if (candidate == own)
                continue;
            // Ids are matched by ordinal substring, so "Lormetra." anywhere in the id counts;
            // panels without a source never match.
            var id = candidate.Source?.Id ?? "";
            if (id.IndexOf("Lormetra.", StringComparison.Ordinal) >= 0)
                return i;
        }
        return -1;
    }
}
