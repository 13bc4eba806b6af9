/*
 * Sets up polling of the day's activity feed file for one Revit process, holding an
 * ActivityToastTracker for that process id. The constructor takes the starting date and byte
 * offset from a clock that can be injected. Unless startWatcher is false, it then starts a file
 * watcher and a 400 ms timer; the timer and the watcher's change and create handlers all call
 * PollNow. Dispose guards against repeat calls with _disposed under _pollLock.
 */
using System;
using System.IO;
using System.Threading;

namespace Lormetra.Mcp.Connect
{
    internal sealed partial class ActivityMonitor : IDisposable
    {
        private readonly ActivityFeed _feed;
        private readonly McpSettingsStore _settingsStore;
        private readonly Func<DateTimeOffset> _now;
        private readonly ActivityToastTracker _tracker;
        private readonly FileSystemWatcher _watcher;
        private readonly Timer _timer;
        private readonly object _pollLock = new object();
        private DateTime _currentDate;
        private long _byteOffset;
        private bool _disposed;

        public ActivityMonitor(
            int currentRevitPid,
            bool russian,
            ActivityFeed feed,
            McpSettingsStore settingsStore,
            Func<DateTimeOffset> now = null,
            bool startWatcher = true)
        {
            _feed = feed;
            _settingsStore = settingsStore;
            // A caller can pass a fixed clock; otherwise local wall-clock time is used, and its
            // Date becomes _currentDate.
            _now = now ?? (() => DateTimeOffset.Now);
            _tracker = new ActivityToastTracker(currentRevitPid, russian);
            _currentDate = _now().Date;
            // The offset comes from EndOffset for the file of the construction date, before any
            // watcher or timer exists, so no poll can run while it is set.
            _byteOffset = EndOffset(_feed.FilePathFor(_currentDate));
            if (startWatcher)
            {
                _watcher = StartWatcher();
                // First fires after 400 ms and then every 400 ms on a thread-pool thread,
                // alongside any watcher callbacks, so PollNow can be entered from several threads.
                _timer = new Timer(
                    _ => PollNow(),
                    null,
                    TimeSpan.FromMilliseconds(400),
                    TimeSpan.FromMilliseconds(400));
            }
        }

        public event Action<ActivityToastPayload> ToastUpdated;
        public event Action<ActivityEvent> ActivityObserved;
        public void Dispose()
        {
            // Only the flag flip is locked, and a second Dispose returns here. With startWatcher
            // false, the null-conditional calls skip the absent watcher and timer.
            lock (_pollLock)
            {
                if (_disposed) return;
                _disposed = true;
            }
            _watcher?.Dispose();
            _timer?.Dispose();
        }

        private void OnFeedFileChanged(object sender, FileSystemEventArgs e)
        {
            PollNow();
        }

        private void OnFeedFileCreated(object sender, FileSystemEventArgs e)
        {
            PollNow();
        }
    }
}
