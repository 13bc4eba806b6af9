namespace Lormetra.WhyHidden.Models;

/// <summary>
/// The names are the fixKind values of the MCP schema.
/// </summary>
public enum FixKind
{
    UnhideElement,
    ResetOverrideGraphics,
    ResetTemporaryHide,
}
