using System.Linq;
using Lormetra.Mcp.Transport;

namespace Lormetra.Mcp.Adapter.Discovery;

internal sealed record PluginPipe(string PipeName, string PluginId, int ProcessId);
internal static class PipeCatalog
{
   /// <summary>
   /// Keeps only names that PipeNames.TryParse accepts, in input order; other pipes are dropped,
   /// and empty input gives an empty list.
   /// </summary>
   public static IReadOnlyList<PluginPipe> Parse(IEnumerable<string> pipeNames) =>
       [.. pipeNames.Select(name =>
         PipeNames.TryParse(name, out var pluginId, out var processId)
            ? new PluginPipe(name, pluginId, processId)
            : null).OfType<PluginPipe>()];

   /// <summary>
   /// Lists every pipe on the local machine as bare names, without the \\.\pipe\ prefix.
   /// Where the Windows pipe namespace does not exist, .NET's named pipes are socket files
   /// <c>CoreFxPipe_&lt;name&gt;</c> in the temporary folder, and those are listed instead.
   /// </summary>
   public static IEnumerable<string> ListSystemPipes() =>
       OperatingSystem.IsWindows()
           ? Directory.GetFiles(@"\\.\pipe\").Select(Path.GetFileName!).OfType<string>()
           : Directory.GetFiles(Path.GetTempPath(), "CoreFxPipe_*").Select(f => Path.GetFileName(f)["CoreFxPipe_".Length..]);
}
