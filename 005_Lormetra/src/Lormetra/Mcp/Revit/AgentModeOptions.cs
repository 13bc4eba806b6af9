/*
 * Carries one plugin's Agent Mode settings: plugin id and the two command types are required and
 * checked for null in the constructor, while log, settings command type, adapter locations and tab
 * name are optional and settable.
 */
using System;
using System.Collections.Generic;
using Lormetra.Mcp.Logging;

namespace Lormetra.Mcp.Revit
{
    public sealed class AgentModeOptions
    {
        public AgentModeOptions(string pluginId, Type commandType, Type availabilityType)
        {
            PluginId = pluginId ?? throw new ArgumentNullException(nameof(pluginId));
            CommandType = commandType ?? throw new ArgumentNullException(nameof(commandType));
            AvailabilityType = availabilityType ?? throw new ArgumentNullException(nameof(availabilityType));
        }

        public string PluginId { get; }

        public Type CommandType { get; }

        public Type AvailabilityType { get; }

        public IMcpLog Log { get; set; }

        public Type SettingsCommandType { get; set; }

        /// <summary>
        /// Defaults to an empty array, so readers get an empty list rather than null when nothing
        /// is set.
        /// </summary>
        public IReadOnlyList<string> AdapterLocations { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Also used to decide whether the panel sits on a Lormetra tab.
        /// </summary>
        public string TabName { get; set; } = "Lormetra";
    }
}
