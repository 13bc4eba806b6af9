/*
 * Forwards each MCP log call to a Serilog logger, changing only the level and passing exception,
 * template and values through as given.
 */
using Lormetra.Mcp.Logging;
using Serilog;
using Serilog.Events;

namespace Lormetra.WhyHidden.Mcp
{
    // Writes the MCP log through the add-in's Serilog logger.
    internal sealed class SerilogMcpLog : IMcpLog
    {
        private readonly ILogger _logger;

        public SerilogMcpLog(ILogger logger)
        {
            _logger = logger;
        }

        public void Write(McpLogLevel level, System.Exception? exception, string messageTemplate, params object?[] propertyValues)
        {
            _logger.Write(Map(level), exception, messageTemplate, propertyValues);
        }

        /// <summary>
        /// Debug, Information and Warning map one to one; any other level, including values with no
        /// member, is logged as Error.
        /// </summary>
        private static LogEventLevel Map(McpLogLevel level) => level switch
        {
            McpLogLevel.Debug => LogEventLevel.Debug,
            McpLogLevel.Information => LogEventLevel.Information,
            McpLogLevel.Warning => LogEventLevel.Warning,
            _ => LogEventLevel.Error,
        };
    }
}
