/*
 * Sends each log call to two optional sinks; either may be null. A McpFileLog gets the message
 * rendered by MessageTemplate. A plugin IMcpLog gets the raw template and values, prefixed with
 * "MCP " and the event name. Failures of either sink are caught, so a logging call never throws. A
 * day change reported by the file triggers expiry pruning.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Lormetra.Mcp.Logging
{
    /// <summary>
    /// The MCP server's own log facade. It writes to one <see cref="McpFileLog"/>
    /// and tees lines into the plugin log where one is wired.
    /// </summary>
    internal sealed class McpLogger
    {
        private readonly IMcpLog _pluginLog;
        private readonly McpFileLog _file;
        /// <summary>
        /// 0 until a file failure is first reported, then 1 from then on.
        /// </summary>
        private int _fileFailureReported;

        public McpLogger(IMcpLog pluginLog, McpFileLog file)
        {
            _pluginLog = pluginLog;
            _file = file;
        }

        public void Debug(string eventName, string template, params object[] values)
        {
            Write(McpLogLevel.Debug, eventName, null, template, values);
        }

        public void Info(string eventName, string template, params object[] values)
        {
            Write(McpLogLevel.Information, eventName, null, template, values);
        }

        public void Warning(string eventName, string template, params object[] values)
        {
            Write(McpLogLevel.Warning, eventName, null, template, values);
        }

        public void Error(string eventName, Exception exception, string template, params object[] values)
        {
            Write(McpLogLevel.Error, eventName, exception, template, values);
        }

        /// <summary>Best-effort; failures are reported, not thrown.</summary>
        public void DeleteExpiredFiles()
        {
            if (_file == null)
            {
                return;
            }

            try
            {
                _file.DeleteExpired();
            }
            catch (Exception exception)
            {
                ReportFileFailure(exception);
            }
        }

        private void Write(McpLogLevel level, string eventName, Exception exception, string template, object[] values)
        {
            if (_file != null)
            {
                try
                {
                    bool dayChanged = _file.Write(level, eventName, MessageTemplate.Render(template, values), exception);
                    if (dayChanged)
                    {
                        // Runs after McpFileLog.Write has released its lock. It is only reached on
                        // the first write of a new day.
                        DeleteExpiredFiles();
                    }
                }
                catch (Exception fileError)
                {
                    ReportFileFailure(fileError);
                }
            }

            // Runs even when the file write failed, so the plugin log still gets the entry.
            WriteToPlugin(level, exception, "MCP " + eventName + ": " + template, values);
        }

        private void ReportFileFailure(Exception error)
        {
            // Interlocked.Exchange lets exactly one caller see 0, so only the first file failure
            // reaches the plugin log as a warning; later ones go to Trace. This path never writes
            // to the file, so a broken file cannot loop back here.
            if (Interlocked.Exchange(ref _fileFailureReported, 1) == 0)
            {
                WriteToPlugin(McpLogLevel.Warning, error, "MCP log file could not be written: {Error}", new object[] { error.Message });
            }
            else
            {
                Trace.WriteLine("Lormetra.Mcp: MCP log file could not be written: " + error.Message);
            }
        }

        private void WriteToPlugin(McpLogLevel level, Exception exception, string template, object[] values)
        {
            if (_pluginLog == null)
            {
                return;
            }

            try
            {
                _pluginLog.Write(level, exception, template, values);
            }
            catch (Exception failure)
            {
                // A failing plugin log is reported to Trace and swallowed, so it cannot throw out
                // of a logging call.
                Trace.WriteLine("Lormetra.Mcp: plugin log failed: " + failure);
            }
        }
    }
}
