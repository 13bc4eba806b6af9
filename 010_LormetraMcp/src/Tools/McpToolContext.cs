namespace Lormetra.Mcp.Tools;

/// <summary>Kontext, den die Laufzeitumgebung einem Tool beim Aufruf mitgibt.</summary>
public abstract class McpToolContext
{
    /// <summary>
    /// Protected constructor: only derived host contexts can be created.
    /// </summary>
    protected McpToolContext()
    {
    }
}
