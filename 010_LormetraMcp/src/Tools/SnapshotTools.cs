using System.Globalization;
using System.IO;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Lormetra.Mcp.Logging;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Revit;

namespace Lormetra.Mcp.Tools;

/// <summary>Arguments for <c>revit.snapshot</c>.</summary>
internal sealed class SnapshotArguments : McpDocumentArguments
{
    /// <summary>Default picture width in pixels; the height follows the aspect ratio of the view.</summary>
    public const int DefaultWidth = 1600;

    /// <summary>Smallest accepted width.</summary>
    public const int MinWidth = 256;

    /// <summary>Largest accepted width.</summary>
    public const int MaxWidth = 8000;

    /// <summary>Name or id of the view to draw; omitted means the active view of the document.</summary>
    [JsonPropertyName("view")]
    public string? View { get; set; }

    /// <summary>Width of the picture in pixels; omitted means <see cref="DefaultWidth"/>. The height follows from the view's own aspect ratio.</summary>
    [JsonPropertyName("width")]
    public int? Width { get; set; }

    /// <summary><c>"visible"</c> (what is on screen, the default) or <c>"whole"</c> (the view's full crop region).</summary>
    [JsonPropertyName("area")]
    public string? Area { get; set; }

    public int EffectiveWidth => Width ?? DefaultWidth;

    /// <summary>The requested area; <see cref="SnapshotArea.Visible"/> when omitted, an invalid parameter when it is not a defined area.</summary>
    public SnapshotArea ParseArea()
    {
        if (Area is null)
        {
            return SnapshotArea.Visible;
        }

        string value = Area.Trim();
        if (string.Equals(value, "visible", StringComparison.OrdinalIgnoreCase))
        {
            return SnapshotArea.Visible;
        }

        if (string.Equals(value, "whole", StringComparison.OrdinalIgnoreCase))
        {
            return SnapshotArea.Whole;
        }

        throw new McpInvalidParamsException("Argument 'area' must be 'visible' or 'whole'.");
    }

    /// <summary>Checks the parameters the JSON schema already promises, so a broken call fails early.</summary>
    public void Validate()
    {
        if (View is not null && View.Trim().Length == 0)
        {
            throw new McpInvalidParamsException("Argument 'view' must be the name or the id of a view; leave it out for the active view.");
        }

        // A null width passes here and later becomes DefaultWidth.
        if (Width is < MinWidth or > MaxWidth)
        {
            throw new McpInvalidParamsException($"Argument 'width' must be a whole number from {MinWidth} to {MaxWidth} pixels.");
        }

        // Parsed only to throw on a bad value; the result is not used here.
        _ = ParseArea();
    }
}

/// <summary>
/// Names of the picture files one kind of capture writes: a prefix, the Revit process id, the time and a running number, optionally followed
/// by the suffix Revit's export appends.
/// </summary>
internal sealed class SnapshotFileName
{
    public const string Extension = ".png";

    private readonly Regex _own;

    private SnapshotFileName(string prefix)
    {
        Prefix = prefix;
        // The first group captures the process id, which TryGetProcessId parses. The optional " -
        // ..." tail is the suffix Revit's export appends, limited to characters a file name can
        // hold. \z rejects a trailing newline, which $ would allow.
        _own = new Regex("^" + Regex.Escape(prefix) + "([0-9]{1,10})-[0-9]{8}-[0-9]{6}-[0-9]{1,9}( - [^\\\\/:*?\"<>|\\r\\n]+)?\\.png\\z", RegexOptions.CultureInvariant);
    }

    public string Prefix { get; }

    public string SearchPattern => Prefix + "*.png";

    public string BuildBase(int processId, DateTimeOffset time, int number) =>
        Prefix + processId.ToString(CultureInfo.InvariantCulture) + "-" + time.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + number.ToString(CultureInfo.InvariantCulture);

    public string Build(int processId, DateTimeOffset time, int number) => BuildBase(processId, time, number) + Extension;

    public bool IsOwnFile(string? name) => name is not null && _own.IsMatch(name);

    public bool TryGetProcessId(string? name, out int processId)
    {
        processId = 0;
        if (name is null)
        {
            return false;
        }

        Match match = _own.Match(name);
        // Ten digits can exceed int.MaxValue; TryParse then fails and the file is not treated as
        // this process's own.
        return match.Success && int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out processId);
    }

    /// <summary><c>true</c> when <paramref name="name"/> is a file Revit wrote for the export started under <paramref name="baseName"/>.</summary>
    public bool IsExportOf(string name, string baseName) =>
        IsOwnFile(name) && (string.Equals(name, baseName + Extension, StringComparison.Ordinal) || name.StartsWith(baseName + " - ", StringComparison.Ordinal));

    public static SnapshotFileName Snapshot { get; } = new SnapshotFileName("lormetra-snapshot-");

    public static SnapshotFileName Screenshot { get; } = new SnapshotFileName("lormetra-screenshot-");
}

/// <summary>The picture <c>revit.snapshot</c> wrote.</summary>
internal sealed class SnapshotResult
{
    public SnapshotResult(string path, ViewInfo view, SnapshotArea area, int widthPixels, int heightPixels, long bytes)
    {
        Path = path;
        View = view;
        Area = area == SnapshotArea.Whole ? "whole" : "visible";
        WidthPixels = widthPixels;
        HeightPixels = heightPixels;
        Bytes = bytes;
    }

    [JsonPropertyName("path")]
    public string Path { get; }

    [JsonPropertyName("view")]
    public ViewInfo View { get; }

    [JsonPropertyName("area")]
    public string Area { get; }

    [JsonPropertyName("widthPixels")]
    public int WidthPixels { get; }

    [JsonPropertyName("heightPixels")]
    public int HeightPixels { get; }

    [JsonPropertyName("bytes")]
    public long Bytes { get; }

    public static string Text(SnapshotResult result, SnapshotLimits limits) =>
        $"Snapshot of view '{result.View.Name}' ({result.View.ViewType}): {result.Path} " +
        $"({result.WidthPixels} x {result.HeightPixels} pixels, {result.Bytes / 1024L} KB). Open the file with your image reader. " +
        "The picture shows drawings of the user's project and stays on this computer; it is deleted automatically " +
        $"(at most {limits.MaxCount.ToString(CultureInfo.InvariantCulture)} snapshots, {limits.MaxAge.TotalHours.ToString("0", CultureInfo.InvariantCulture)} hours, " +
        (limits.MaxTotalBytes / 1048576L).ToString(CultureInfo.InvariantCulture) +
        " MB, and when Revit closes).";
}

/// <summary>One file in the snapshot folder, as the retention rules see it.</summary>
internal readonly record struct SnapshotFileInfo(string Name, DateTimeOffset Modified, long Size);

/// <summary>How many snapshot files are kept, for how long, and how many bytes they may take together.</summary>
internal sealed record SnapshotLimits(int MaxCount, TimeSpan MaxAge, long MaxTotalBytes)
{
    /// <summary>The same limits with <paramref name="slots"/> fewer files allowed, so new files still fit afterwards.</summary>
    public SnapshotLimits LeavingRoom(int slots) => this with { MaxCount = Math.Max(0, MaxCount - slots) };

    public static SnapshotLimits Default { get; } = new SnapshotLimits(20, TimeSpan.FromHours(24), 200L * 1024 * 1024);
}

/// <summary>Decides which snapshot files have outlived the limits.</summary>
internal static class SnapshotRetention
{
    /// <summary>
    /// The names of the files to delete: newest first, files are kept until one breaks a limit; that file and every older one expire.
    /// </summary>
    public static IReadOnlyList<string> SelectExpired(SnapshotFileName naming, IEnumerable<SnapshotFileInfo> files, DateTimeOffset now, SnapshotLimits limits)
    {
        // Newest first, with the name as tie-break, so files with equal write times always sort
        // the same way and the same file expires on every run.
        SnapshotFileInfo[] ordered = files
            .Where(f => naming.IsOwnFile(f.Name))
            .OrderByDescending(f => f.Modified)
            .ThenByDescending(f => f.Name, StringComparer.Ordinal)
            .ToArray();
        List<string> expired = new();
        long keptBytes = 0;
        bool expiring = false;
        for (int index = 0; index < ordered.Length; index++)
        {
            SnapshotFileInfo file = ordered[index];
            if (!expiring)
            {
                // Once a file breaks a limit, every older file expires too, even if it alone would
                // fit. Example: limits 20 files, 24 hours, 200 MB; with 25 files the newest 20 are
                // kept unless age or size stops the run sooner.
                expiring = index >= limits.MaxCount || now - file.Modified > limits.MaxAge || keptBytes + file.Size > limits.MaxTotalBytes;
            }

            if (expiring)
            {
                expired.Add(file.Name);
            }
            else
            {
                // Only kept files count toward the byte total, so one large old file does not push
                // newer ones out.
                keptBytes += file.Size;
            }
        }

        return expired;
    }
}

/// <summary>The snapshot folder: new file names, finishing an export, and deleting files that are too old or belong to this session.</summary>
internal sealed class SnapshotStore
{
    private readonly SnapshotLimits _limits;
    private readonly int _processId;
    private readonly Func<DateTimeOffset> _now;
    private readonly McpLogger _log;
    private readonly SnapshotFileName _naming;

    public SnapshotStore(string directory, SnapshotLimits limits, int processId, Func<DateTimeOffset> now, McpLogger log, SnapshotFileName? naming = null)
    {
        _naming = naming ?? SnapshotFileName.Snapshot;
        Directory = directory ?? throw new ArgumentNullException(nameof(directory));
        _limits = limits ?? throw new ArgumentNullException(nameof(limits));
        _processId = processId;
        _now = now ?? throw new ArgumentNullException(nameof(now));
        _log = log ?? throw new ArgumentNullException(nameof(log));
    }

    public static string DefaultDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lormetra", "Mcp", "snapshots");

    public string Directory { get; }

    /// <summary>Deletes the files beyond the limits, leaving room for <paramref name="reserveSlots"/> new ones; returns how many were deleted.</summary>
    public int CleanExpired(int reserveSlots = 0)
    {
        FileInfo[] files = ListFiles();
        IReadOnlyList<string> expired = SnapshotRetention.SelectExpired(
            _naming,
            files.Select(f => new SnapshotFileInfo(f.Name, new DateTimeOffset(f.LastWriteTimeUtc, TimeSpan.Zero), f.Length)),
            _now(),
            _limits.LeavingRoom(reserveSlots));
        int deleted = Delete(expired);
        if (deleted > 0)
        {
            _log.Info("SnapshotCleanup", "Deleted {Count} old snapshot file(s) from {Folder}", deleted, Directory);
        }

        return deleted;
    }

    /// <summary>Deletes every file this Revit process wrote; returns how many were deleted.</summary>
    public int DeleteOwn()
    {
        string[] own = ListFiles()
            .Where(f => _naming.TryGetProcessId(f.Name, out int processId) && processId == _processId)
            .Select(f => f.Name)
            .ToArray();
        int deleted = Delete(own);
        if (deleted > 0)
        {
            _log.Info("SnapshotCleanup", "Deleted {Count} snapshot file(s) of this Revit session from {Folder}", deleted, Directory);
        }

        return deleted;
    }

    /// <summary>A path without extension that no existing export uses yet; the folder is created when missing.</summary>
    public string NewBasePath()
    {
        System.IO.Directory.CreateDirectory(Directory);
        string[] existing = ListFiles().Select(f => f.Name).ToArray();
        DateTimeOffset now = _now();
        // The loop always ends, because the existing list is finite and the number keeps growing
        // until a base name is free.
        for (int number = 1; ; number++)
        {
            string baseName = _naming.BuildBase(_processId, now, number);
            // Looks for exports with a suffix as well as the plain name, so a base name Revit
            // already used with a suffix is not reused within the same second.
            if (!existing.Any(n => _naming.IsExportOf(n, baseName)))
            {
                return Path.Combine(Directory, baseName);
            }
        }
    }

    /// <summary>Finds the file Revit exported for <paramref name="basePath"/> and renames it to the plain name when it can.</summary>
    public string Complete(string basePath)
    {
        // The comparison ignores case, since Windows paths are case-insensitive. Without this
        // check, the rename and the returned path could point outside the folder.
        if (!string.Equals(Path.GetDirectoryName(basePath), Directory, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("The base path must be inside the snapshot folder.", nameof(basePath));
        }

        string baseName = Path.GetFileName(basePath);
        string[] exported = ListFiles()
            .Where(f => _naming.IsExportOf(f.Name, baseName))
            .Select(f => f.Name)
            .ToArray();
        if (exported.Length == 0)
        {
            throw new McpErrorException(McpErrorCodes.InternalError, "Revit did not create the snapshot file. The view may not support image export (a schedule, for example); try another view.");
        }

        // More than one match means the export cannot be told apart, so the call fails instead of
        // guessing.
        if (exported.Length > 1)
        {
            throw new McpErrorException(McpErrorCodes.InternalError, "Revit exported more than one file for this snapshot (" + string.Join(", ", exported) + "); none was chosen.");
        }

        string actual = Path.Combine(Directory, exported[0]);
        string clean = basePath + SnapshotFileName.Extension;
        if (string.Equals(actual, clean, StringComparison.Ordinal))
        {
            return clean;
        }

        try
        {
            File.Move(actual, clean);
            return clean;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.Warning("SnapshotRenameFailed", "Snapshot file {File} could not be renamed to {Clean}: {Error}", exported[0], Path.GetFileName(clean), ex.Message);
            // If the rename fails, the suffixed file is still valid, so its path is returned
            // instead of failing the snapshot.
            return actual;
        }
    }

    private FileInfo[] ListFiles()
    {
        try
        {
            if (!System.IO.Directory.Exists(Directory))
            {
                return Array.Empty<FileInfo>();
            }

            return new DirectoryInfo(Directory)
                .GetFiles(_naming.SearchPattern, SearchOption.TopDirectoryOnly)
                .Where(f => _naming.IsOwnFile(f.Name))
                .ToArray();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.Warning("SnapshotFolderUnreadable", "Snapshot folder {Folder} could not be read: {Error}", Directory, ex.Message);
            // An unreadable folder is treated as empty, so cleanup and naming carry on instead of
            // throwing.
            return Array.Empty<FileInfo>();
        }
    }

    private int Delete(IEnumerable<string> names)
    {
        int deleted = 0;
        foreach (string name in names)
        {
            // Checked again at deletion so that only names that fit the pattern are ever deleted,
            // whichever caller supplied the list.
            if (!_naming.IsOwnFile(name))
            {
                continue;
            }

            try
            {
                File.Delete(Path.Combine(Directory, name));
                deleted++;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _log.Warning("SnapshotCleanupFailed", "Snapshot file {File} could not be deleted: {Error}", name, ex.Message);
            }
        }

        return deleted;
    }
}
