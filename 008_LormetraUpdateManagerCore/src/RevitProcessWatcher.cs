/*
 * Reports which processes with two fixed names are running. Inspect looks up the first name every
 * time and the second only when asked, returning both lists in one immutable snapshot. The default
 * lookup enumerates the names through Process, reads each window title and disposes every handle.
 * A lookup delegate can be injected in place of the system query.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Lormetra.UpdateManager.Core
{
    /// <summary>
    /// Immutable record built from a live process; WindowTitle is null when the title was blank or
    /// unreadable.
    /// </summary>
    public sealed class RunningProcessInfo
    {
        public RunningProcessInfo(int processId, string processName, string windowTitle)
        {
            ProcessId = processId;
            ProcessName = processName;
            WindowTitle = windowTitle;
        }

        public int ProcessId { get; }
        public string ProcessName { get; }
        public string WindowTitle { get; }
    }

    public sealed class ProcessBlockSnapshot
    {
        public ProcessBlockSnapshot(IReadOnlyList<RunningProcessInfo> revitProcesses, IReadOnlyList<RunningProcessInfo> claudeProcesses)
        {
            RevitProcesses = revitProcesses;
            ClaudeProcesses = claudeProcesses;
        }

        public IReadOnlyList<RunningProcessInfo> RevitProcesses { get; }
        public IReadOnlyList<RunningProcessInfo> ClaudeProcesses { get; }
        /// <summary>
        /// Both flags derive from list counts, so an empty list means not running.
        /// </summary>
        public bool IsRevitRunning => RevitProcesses.Count > 0;
        public bool IsClaudeRunning => ClaudeProcesses.Count > 0;
    }

    public sealed class RevitProcessWatcher
    {
        private readonly Func<string, IReadOnlyList<RunningProcessInfo>> _queryByName;

        public RevitProcessWatcher() : this(QuerySystemProcesses)
        {
        }

        internal RevitProcessWatcher(Func<string, IReadOnlyList<RunningProcessInfo>> queryByName)
        {
            _queryByName = queryByName ?? throw new ArgumentNullException(nameof(queryByName));
        }

        /// <summary>
        /// Names are passed without the ".exe" extension. When checkClaude is false, the second
        /// list is an empty array rather than null.
        /// </summary>
        public ProcessBlockSnapshot Inspect(bool checkClaude)
        {
            var revit = _queryByName("Revit");
            var claude = checkClaude ? _queryByName("claude") : Array.Empty<RunningProcessInfo>();
            return new ProcessBlockSnapshot(revit, claude);
        }

        private static IReadOnlyList<RunningProcessInfo> QuerySystemProcesses(string processName)
        {
            var results = new List<RunningProcessInfo>();
            Process[] processes;
            try
            {
                processes = Process.GetProcessesByName(processName);
            }
            catch (PlatformNotSupportedException)
            {
                return results;
            }

            foreach (var process in processes)
            {
                try
                {
                    string title = null;
                    try
                    {
                        // Reading the title throws InvalidOperationException if the process has
                        // exited; that case and a blank title both leave title null.
                        title = string.IsNullOrWhiteSpace(process.MainWindowTitle) ? null : process.MainWindowTitle;
                    }
                    catch (InvalidOperationException)
                    {
                    }

                    results.Add(new RunningProcessInfo(process.Id, process.ProcessName, title));
                }
                finally
                {
                    // Each Process handle is disposed even if building the record throws.
                    process.Dispose();
                }
            }

            return results;
        }
    }
}
