using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lormetra.Mcp.Transport;

/// <summary>
/// The names of the named pipes open on this machine, read from the Windows pipe namespace.
/// </summary>
internal static class PipeList
{
    public static IReadOnlyList<string> All() =>
        Directory.GetFiles(@"\\.\pipe\").Select(Path.GetFileName).OfType<string>().ToArray();
}
