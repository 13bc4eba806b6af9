namespace Lormetra.Mcp.Tools;

/// <summary>The fetch a read-tool event filter should run, and how many hits it can keep.</summary>
/// <param name="Query">The fetch parameters.</param>
/// <param name="Fill">How many filtered hits to hold.</param>
internal readonly record struct EventPlan(EventQuery Query, int Fill);
