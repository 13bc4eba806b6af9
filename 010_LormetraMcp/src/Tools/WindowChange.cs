/*
 * Names the kinds of change that can apply to a window.
 */
namespace Lormetra.Mcp.Tools;

internal enum WindowChange
{
    None = 0,
    Maximize = 1,
    Restore = 2,
    Resize = 3,
}
