using System.Threading;

namespace Lormetra.Mcp.Logging;

/// <summary>
/// Fans one event out to the plugin's own log and the shared file log.
/// </summary>
internal sealed class McpLogger
{
    private readonly IMcpLog? _pluginLog;
    private readonly McpFileLog? _file;
    /// <summary>
    /// 0 until the first file failure is reported, then 1; changed atomically, so concurrent
    /// writers report it only once.
    /// </summary>
    private int _fileFailureReported;

    public McpLogger(IMcpLog? pluginLog, McpFileLog? file = null)
    {
        _pluginLog = pluginLog;
        _file = file;
    }

    public void Debug(string eventName, string template, params object[] values)
        => Write(McpLogLevel.Debug, eventName, null, template, values);

    public void Info(string eventName, string template, params object[] values)
        => Write(McpLogLevel.Information, eventName, null, template, values);

    public void Warning(string eventName, string template, params object[] values)
        => Write(McpLogLevel.Warning, eventName, null, template, values);

    public void Error(string eventName, Exception exception, string template, params object[] values)
        => Write(McpLogLevel.Error, eventName, exception, template, values);

    /// <summary>
    /// Removes expired log files. A failure is reported, never thrown.
    /// </summary>
    public void DeleteExpiredFiles()
    {
        if (_file is null)
        {
            return;
        }
        try
        {
            _file.DeleteExpired();
        }
        catch (Exception error)
        {
            ReportFileFailure(error);
        }
    }

    private void Write(McpLogLevel level, string eventName, Exception? exception,
        string template, object[] values)
    {
        if (_file is not null)
        {
            try
            {
                // Rendering happens inside the try, so a bad template is treated as a file failure
                // and cannot reach the caller.
                var rendered = MessageTemplate.Render(template, values);
                if (_file.Write(level, eventName, rendered, exception))
                {
                    // First write of a new day: that is when retention must run.
                    DeleteExpiredFiles();
                }
            }
            catch (Exception error)
            {
                ReportFileFailure(error);
            }
        }
        // The plugin log always gets the raw template and values, even when the file write has
        // failed.
        WriteToPlugin(level, exception, "MCP " + eventName + ": " + template, values);
    }

    private void ReportFileFailure(Exception error)
    {
        // Later failures go only to Trace, so a broken disk does not flood the plugin log.
        if (Interlocked.Exchange(ref _fileFailureReported, 1) == 0)
        {
            // One warning naming the cause, not one per event.
            WriteToPlugin(McpLogLevel.Warning, error, "MCP log file could not be written: {Error}",
                new object[] { error.Message });
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Lormetra.Mcp: MCP log file could not be written: " + error.Message);
        }
    }

    /// <summary>
    /// Never lets a logger failure become a command failure.
    /// </summary>
    private void WriteToPlugin(McpLogLevel level, Exception? exception, string template, object[] values)
    {
        if (_pluginLog is null)
        {
            return;
        }
        try
        {
            _pluginLog.Write(level, exception, template, values);
        }
        catch (Exception nested)
        {
            System.Diagnostics.Trace.WriteLine("Lormetra.Mcp: plugin log failed: " + nested);
        }
    }
}
