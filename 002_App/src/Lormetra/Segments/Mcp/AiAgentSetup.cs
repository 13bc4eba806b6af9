using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lormetra.Mcp.Hosting;
using Lormetra.Mcp.Revit;

namespace Lormetra.Segments.Mcp
{
    internal static class AiAgentSetup
    {
        /// <summary>
        /// Resolve the dev-build adapter location from the assembly's
        /// <c>AssemblyMetadata("LormetraMcpAdapterDevPath", ...)</c> attribute.
        /// Returns an empty list when the attribute is missing or blank.
        /// </summary>
        public static IReadOnlyList<string> DevAdapterLocations()
        {
            // The key match is ordinal and case-sensitive, and only the first matching attribute
            // is used.
            var meta = typeof(AiAgentSetup).Assembly
                .GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => string.Equals(a.Key, "LormetraMcpAdapterDevPath", StringComparison.Ordinal));
            var value = meta?.Value;
            // A blank or whitespace value yields an empty list rather than a list holding an empty
            // path.
            return string.IsNullOrWhiteSpace(value) ? Array.Empty<string>() : new[] { value! };
        }
    }
}
