/*
 * Checks each MCP tool against the Segments tool-name lists before it is added to a host, and
 * enforces annotation hints by category. Change tools need destructiveHint, an McpChangeArguments
 * argument type and a dryRun entry in the schema. Read tools must be read-only and
 * non-destructive. Selection tools must be neither read-only nor destructive. Export tools must
 * not be destructive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;
using Lormetra.Mcp.Tools;

namespace Lormetra.Segments.Mcp
{
    internal static class ChangeToolGuard
    {
        public static void RegisterAll(McpHost host, IEnumerable<IMcpTool> tools)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));
            if (tools == null)
                throw new ArgumentNullException(nameof(tools));

            foreach (var tool in tools)
            {
                // Validate runs before AddTool, so a rejected tool is never added. Tools earlier
                // in the sequence stay registered when a later one throws.
                Validate(tool);
                host.AddTool(tool);
            }
        }

        public static void Validate(IMcpTool tool)
        {
            var definition = tool.Definition;
            // Unknown names are rejected first, so each later branch only sees names listed in
            // SegmentsToolNames.
            if (!SegmentsToolNames.IsKnown(definition.Name))
                throw new InvalidOperationException($"Tool '{definition.Name}' is not in SegmentsToolNames.");

            // Categories are tested in the order change, read-only, selection, export. A name in
            // several lists is judged only by the first list that contains it.
            if (SegmentsToolNames.ChangeTools.Contains(definition.Name, StringComparer.Ordinal))
            {
                if (!definition.Annotations.DestructiveHint)
                    throw new InvalidOperationException($"Change tool '{definition.Name}' must set destructiveHint=true.");
                if (!HasMcpChangeArgumentsBase(tool.GetType()))
                    throw new InvalidOperationException($"Change tool '{definition.Name}' must use McpChangeArguments.");
                // This is a plain ordinal text search of the raw schema JSON. The quoted word
                // anywhere in it passes, even when it is nested or appears inside a description
                // string.
                var schema = definition.InputSchema.GetRawText();
                if (schema.IndexOf("\"dryRun\"", StringComparison.Ordinal) < 0)
                    throw new InvalidOperationException($"Change tool '{definition.Name}' schema must declare 'dryRun'.");
                return;
            }

            if (SegmentsToolNames.ReadOnlyTools.Contains(definition.Name, StringComparer.Ordinal))
            {
                if (!definition.Annotations.ReadOnlyHint || definition.Annotations.DestructiveHint)
                    throw new InvalidOperationException($"Read tool '{definition.Name}' must set readOnlyHint=true and destructiveHint=false.");
                return;
            }

            if (SegmentsToolNames.SelectionTools.Contains(definition.Name, StringComparer.Ordinal))
            {
                if (definition.Annotations.ReadOnlyHint || definition.Annotations.DestructiveHint)
                    throw new InvalidOperationException($"Selection tool '{definition.Name}' must set readOnlyHint=false and destructiveHint=false.");
                return;
            }

            if (SegmentsToolNames.ExportTools.Contains(definition.Name, StringComparer.Ordinal))
            {
                if (definition.Annotations.DestructiveHint)
                    throw new InvalidOperationException($"Export tool '{definition.Name}' must not set destructiveHint=true.");
                return;
            }

            // Names outside all four lists get no hint check. Only segments_dev_run_tests must
            // also be marked development-only.
            if (definition.Name.Equals("segments_dev_run_tests", StringComparison.Ordinal) && !definition.DevelopmentOnly)
                throw new InvalidOperationException($"Development tool '{definition.Name}' must set developmentOnly=true.");
        }

        private static bool HasMcpChangeArgumentsBase(Type toolType)
        {
            // Walks up the base-type chain to the first McpTool<T> instantiation. For example, a
            // tool deriving from McpTool<ChangeTypeArguments> yields true because that argument
            // type extends McpChangeArguments.
            for (var type = toolType; type is not null; type = type.BaseType!)
            {
                if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(McpTool<>))
                    continue;

                var argumentsType = type.GetGenericArguments()[0];
                return typeof(McpChangeArguments).IsAssignableFrom(argumentsType);
            }

            // Reached when no type in the chain is an McpTool<> instantiation.
            return false;
        }
    }
}
