using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Revit;

/// <summary>
/// Настройки кнопки Agent Mode, задаваемые плагином.
/// </summary>
public sealed class AgentModeOptions(string pluginId, Type commandType, Type availabilityType)
{
    /// <summary>
    /// Машинный идентификатор плагина.
    /// </summary>
    public string PluginId { get; } = pluginId ?? throw new ArgumentNullException(nameof(pluginId));

    /// <summary>
    /// Имя вкладки ленты, на которую кладётся кнопка.
    /// </summary>
    public string TabName { get; set; } = "Lormetra";

    /// <summary>
    /// Класс команды Revit, несущий кнопку Agent Mode.
    /// </summary>
    public Type CommandType { get; } = commandType ?? throw new ArgumentNullException(nameof(commandType));

    /// <summary>
    /// Класс допуска команды кнопки.
    /// </summary>
    public Type AvailabilityType { get; } = availabilityType ?? throw new ArgumentNullException(nameof(availabilityType));

    /// <summary>
    /// Куда писать диагностику кнопки.
    /// </summary>
    public IMcpLog? Log { get; set; }

    /// <summary>
    /// Каталоги, где может лежать адаптер.
    /// </summary>
    public IReadOnlyList<string> AdapterLocations { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Класс команды окна настроек.
    /// </summary>
    public Type? SettingsCommandType { get; set; }
}
