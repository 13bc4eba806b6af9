/*
 * Supplies development adapter locations; the list returned is always empty.
 */
using System;

namespace Lormetra.WhyHidden.Mcp;

internal static class AiAgentSetup
{
    public static string[] DevelopmentAdapterLocations() => Array.Empty<string>();
}
