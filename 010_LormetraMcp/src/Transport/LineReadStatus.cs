/*
 * Tells how an attempt to read one line of input ended.
 */
namespace Lormetra.Mcp.Transport;

internal enum LineReadStatus
{
    Message = 0,
    TooLarge = 1,
    EndOfStream = 2,
}
