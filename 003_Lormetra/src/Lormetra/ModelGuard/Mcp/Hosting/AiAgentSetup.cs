/*
 * Returns an empty array of development adapter locations on every call.
 */
using System;

namespace Lormetra.ModelGuard.Mcp.Hosting
{
    internal static class AiAgentSetup
    {
        public static string[] DevelopmentAdapterLocations()
        {
            return Array.Empty<string>();
        }
    }
}
