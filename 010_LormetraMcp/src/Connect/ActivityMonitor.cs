using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Lormetra.Mcp.Connect;

/// <summary>
/// Combines the activity feed reader and the toast tracker into a single push stream of
/// <see cref="ToastUpdated"/> events.
///
/// Triggers: an active <see cref="FileSystemWatcher"/> on the feed directory plus a 400ms Timer.
/// Both triggers run the same poll; reading is incremental through <see cref="ActivityFeed.ReadNew"/>.
///
/// Threading: this class owns a mutex around <see cref="PollNow"/>; the watcher callback and the
/// timer callback share the same critical section. <see cref="ToastUpdated"/> fires on whichever
/// thread ran the poll (the FSW notification thread or the timer pool thread).
///
/// Disposal: <see cref="Dispose"/> disposes the watcher and the timer. After dispose,
/// no further callbacks fire (the timer's queued tick may complete in flight; we guard with the
/// disposed flag inside PollNow).
/// </summary>
internal sealed class ActivityMonitor : IDisposable
{
    /// <summary>
    /// Read only under _pollLock; ReadNew advances _byteOffset through a ref, so every read of the
    /// feed must hold the lock.
    /// </summary>
    private readonly ActivityFeed _feed;
    private readonly McpSettingsStore _settingsStore;
    private readonly Func<DateTimeOffset> _now;
    private readonly ActivityToastTracker _tracker;
    private readonly FileSystemWatcher? _watcher;
    private readonly Timer? _timer;
    private readonly object _pollLock = new();

    private DateTime _currentDate;
    /// <summary>
    /// Byte position in today's feed file up to which events have already been read and handed out.
    /// </summary>
    private long _byteOffset;
    private bool _disposed;

    /// <param name="startWatcher">When true, arms an <see cref="FileSystemWatcher"/> AND schedules
    /// a 400ms timer for periodic polling. When false, no background activity is
    /// scheduled — the caller drives polls explicitly via <see cref="PollNow"/>.</param>
    public ActivityMonitor(
        int currentRevitPid,
        bool russian,
        ActivityFeed feed,
        McpSettingsStore settingsStore,
        Func<DateTimeOffset>? now = null,
        bool startWatcher = true)
    {
        _feed = feed;
        _settingsStore = settingsStore;
        _now = now ?? (() => DateTimeOffset.Now);
        _tracker = new ActivityToastTracker(currentRevitPid, russian);
        _currentDate = _now().Date;
        // Starting at the current end of today's file means events written before this monitor
        // existed never raise a toast.
        _byteOffset = EndOffset(_feed.FilePathFor(_currentDate));

        if (startWatcher)
        {
            _watcher = StartWatcher();
            // The timer covers changes the watcher misses or never reports, and it is the only
            // trigger when StartWatcher returned null.
            _timer = new Timer(_ => PollNow(), null, TimeSpan.FromMilliseconds(400), TimeSpan.FromMilliseconds(400));
        }
    }

    public event Action<ActivityToastPayload>? ToastUpdated;

    public void PollNow()
    {
        IReadOnlyList<ActivityEvent> events;
        McpSettings settings;
        // The watcher and the timer can poll at the same moment; the lock keeps two polls from
        // reading the same bytes and raising the same events twice.
        lock (_pollLock)
        {
            if (_disposed)
            {
                return;
            }
            var today = _now().Date;
            // A new day means a new feed file, which is read from its start so that its first
            // events are not skipped.
            if (today != _currentDate)
            {
                _currentDate = today;
                _byteOffset = 0;
            }
            try
            {
                events = _feed.ReadNew(_currentDate, ref _byteOffset);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return;
            }
            if (events.Count == 0)
            {
                return;
            }
            // Settings are loaded only when there is something to process, so an idle poll never
            // touches the settings file.
            settings = _settingsStore.Load();
        }

        // Events are raised outside the lock so that a slow or re-entrant handler cannot block the
        // next poll. Two polls can therefore raise events at the same time.
        foreach (ActivityEvent ev in events)
        {
            ActivityObserved?.Invoke(ev);
            ActivityToastPayload? payload = _tracker.Process(ev, settings);
            if (payload != null)
            {
                ToastUpdated?.Invoke(payload);
            }
        }
    }

    /// <summary>Raised for every parsed activity event regardless of <see cref="McpSettings"/>.
    /// Observers that only react to toast updates subscribe to <see cref="ToastUpdated"/>.</summary>
    public event Action<ActivityEvent>? ActivityObserved;

    public void Dispose()
    {
        // The flag is set under the lock, so a poll that takes the lock afterwards returns at
        // once; a poll already past the check still raises its events.
        lock (_pollLock)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
        }
        _watcher?.Dispose();
        _timer?.Dispose();
    }

    private FileSystemWatcher? StartWatcher()
    {
        try
        {
            Directory.CreateDirectory(_feed.DirectoryPath);
            // Only files matching the feed's name pattern wake the monitor; other files in the
            // directory are ignored.
            var watcher = new FileSystemWatcher(_feed.DirectoryPath, "activity-*.jsonl")
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime
            };
            watcher.Changed += (_, _) => PollNow();
            watcher.Created += (_, _) => PollNow();
            watcher.EnableRaisingEvents = true;
            return watcher;
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
        {
            return null;
        }
    }

    /// <summary>Returns the end-of-file position of <paramref name="path"/>. If the file does not
    /// exist, returns 0. Used at startup to suppress toasts from events that were appended before
    /// this monitor was created.</summary>
    private static long EndOffset(string path)
    {
        try
        {
            FileInfo info = new(path);
            return info.Exists ? info.Length : 0;
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
        {
            return 0;
        }
    }
}
