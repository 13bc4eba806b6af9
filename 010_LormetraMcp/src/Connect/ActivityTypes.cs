/*
 * Constants and enums for MCP activity tracking: string event kinds and statuses beside matching
 * history and toast enums, plus history-scope and toast-mode settings.
 */
namespace Lormetra.Mcp.Connect;

internal static class ActivityEventKinds
{
    public const string Start = "start";
    public const string End = "end";
}

internal enum ActivityHistoryStatus
{
    Running = 0,
    Ok = 1,
    Error = 2,
}

internal static class ActivityStatuses
{
    public const string Running = "running";
    public const string Ok = "ok";
    public const string Error = "error";
}

internal enum ActivityToastState
{
    Running = 0,
    Ok = 1,
    Error = 2,
}

internal enum McpHistoryScope
{
    CurrentRevit = 0,
    All = 1,
    /// <summary>
    /// Default aliases CurrentRevit, so both share the value 0.
    /// </summary>
    Default = CurrentRevit,
}

internal enum McpToastMode
{
    All = 0,
    ErrorsOnly = 1,
    Off = 2,
    /// <summary>
    /// Default aliases All, so both share the value 0.
    /// </summary>
    Default = All,
}
