/*
 * Logging abstraction taking a level, an exception and a message template with property values.
 */
using System;

namespace Lormetra.Mcp.Logging;

public interface IMcpLog
{
    void Write(McpLogLevel level, Exception exception, string messageTemplate, params object[] propertyValues);
}

public enum McpLogLevel
{
    Debug = 0,
    Information = 1,
    Warning = 2,
    Error = 3,
}
