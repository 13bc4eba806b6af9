using System;
using System.Collections.Generic;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Tools;

/// <summary>One raw stack frame: which assembly, type and method.</summary>
internal readonly record struct FrameInfo(string Assembly, string Type, string Method);

/// <summary>
/// Decision logic of the exception watch without Revit dependencies:
/// which exceptions are expected, on which frame own code sits and how a category
/// and its text look.
/// </summary>
internal static class ExceptionRules
{
    /// <summary>Upper bound for the stack walk.</summary>
    public const int TopFrames = 8;

    /// <summary>
    /// Matched by full type name, so these types need no reference to their assemblies.
    /// </summary>
    private static readonly HashSet<string> ExpectedTypeNames = new (StringComparer.Ordinal)
    {
        "Autodesk.Revit.Exceptions.OperationCanceledException",
        "System.Threading.ThreadAbortException",
        "System.Threading.ThreadInterruptedException"
    };

    /// <summary>
    /// Expected ends of processing: protocol errors of the tools, cancellations and
    /// aborted or interrupted threads.
    /// </summary>
    public static bool IsExpected(Exception exception) =>
        exception is McpErrorException or OperationCanceledException
        || ExpectedTypeNames.Contains(exception.GetType().FullName ?? string.Empty);

    /// <summary>
    /// The first topmost frame whose assembly starts with the prefix (case-sensitive).
    /// null - the exception happened outside of own code.
    /// </summary>
    public static FrameInfo? FindOwnFrame(IReadOnlyList<FrameInfo> frames, string assemblyPrefix)
    {
        // Only the top frames count: an own frame deeper than TopFrames leaves the exception
        // unreported.
        var limit = Math.Min(frames.Count, TopFrames);

        for (var i = 0; i < limit; i++)
            if (frames[i].Assembly.Length > 0 && frames[i].Assembly.StartsWith(assemblyPrefix, StringComparison.Ordinal))
                return frames[i];

        return null;
    }

    /// <summary>Category key: exception type plus exact place in own code.</summary>
    public static string Key(Exception exception, FrameInfo frame) =>
        $"{exception.GetType().FullName}@{frame.Type}.{frame.Method}";

    /// <summary>Text of the first recording of a category.</summary>
    public static string Describe(Exception exception, FrameInfo frame) =>
        $"{exception.GetType().Name}: {exception.Message} in {frame.Type}.{frame.Method}";
}
