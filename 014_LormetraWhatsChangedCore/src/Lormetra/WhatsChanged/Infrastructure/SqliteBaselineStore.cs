/*
 * Stores change-tracking baselines for a host model and its related documents in a per-project
 * SQLite file, along with a staging copy of the latest full scan. GetDatabasePath resolves that
 * file under the user's local application data. When no file exists there yet, it moves in an
 * older copy from a GUID-named folder or from a folder beside the model, but only if that copy
 * belongs to the same host key. Many public methods call InitializeAsync first to create or
 * upgrade the schema, then open their own short-lived connection. The multi-step writes run inside
 * one transaction that is rolled back and rethrown on failure. Baseline rows can be replaced
 * wholesale, merged per document, patched per element, or swapped in from the scan snapshot when
 * the caller presents the matching token, while an AppState key-value table carries the capture
 * version, the host document key and the pending snapshot token.
 */
using Lormetra.WhatsChanged.Core;
using Lormetra.WhatsChanged.Core.Interfaces;
using Lormetra.WhatsChanged.Core.Models;
using Microsoft.Data.Sqlite;
using System.Globalization;
using System.IO;

namespace Lormetra.WhatsChanged.Infrastructure;

/// <summary>
/// Holds no fields beyond constants, so each call works only from the database path it is given,
/// opens its own connection, and one instance can serve several databases.
/// </summary>
public sealed class SqliteBaselineStore : IBaselineStore
{
    /// <summary>
    /// Keys of rows in the AppState table; every value is stored as text, so numbers are written
    /// and parsed with the invariant culture.
    /// </summary>
    private const string ParameterCaptureVersionKey = "ParameterCaptureVersion";
    private const string HostDocumentKeyStateKey = "HostDocumentKey";
    /// <summary>
    /// PromoteScanSnapshotAsync and ClearScanSnapshotAsync also spell this key as a literal inside
    /// their SQL, so those literals must stay equal to this value.
    /// </summary>
    private const string ScanSnapshotIdStateKey = "ScanSnapshotId";
    /// <summary>
    /// These names are interpolated into SQL by InsertDocumentAsync and InsertElementsAsync, so
    /// callers pass only these constants there, never outside text.
    /// </summary>
    private const string BaselineDocumentsTable = "Documents";
    private const string BaselineElementsTable = "ElementBaseline";
    private const string SnapshotDocumentsTable = "SnapshotDocuments";
    private const string SnapshotElementsTable = "SnapshotElements";
    /// <summary>
    /// Shared by InsertElementsAsync and the INSERT ... SELECT in PromoteScanSnapshotAsync. Its
    /// order must match the VALUES list in InsertElementsAsync, and both element tables must keep
    /// every column named here for the snapshot copy to work. LoadBaselineAsync selects the same
    /// columns in the same order and reads them by position.
    /// </summary>
    private const string ElementColumns =
        """
        DocumentKey, UniqueId, Category, FamilyName, TypeName, Level, Phase,
        GeometryFingerprint, ParameterFingerprint, ParametersJson,
        LocationX, LocationY, LocationZ, Rotation, DisplayLabel,
        BBoxMinX, BBoxMinY, BBoxMinZ, BBoxMaxX, BBoxMaxY, BBoxMaxZ, RawParametersJson, ElementId
        """;
    private const string ProjectStateFileName = "ProjectState.db";

    /// <summary>
    /// Always returns the central path, whether or not a file exists there or any migration
    /// succeeded, and does not create the file itself. Legacy candidates are tried in a fixed
    /// order. Each TryMigrateLegacyDatabase call returns early once the central file exists, so the
    /// first candidate that passes the host-key check wins and any later ones stay where they are.
    /// </summary>
    public string GetDatabasePath(string hostModelPath, Guid? projectGuid)
    {
        var hostKey = DocumentKey.ForHost(projectGuid, hostModelPath).Value;
        var projectFolder = HostSessionGuard.HostKeyFolderName(hostKey);
        // LocalApplicationData is per user, so each Windows account gets its own central copy of
        // the project state.
        var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var appRoot = Path.Combine(root, "Lormetra", "WhatsChanged");
        var centralDatabasePath = Path.Combine(appRoot, projectFolder, ProjectStateFileName);

        // A null projectGuid falls back to Guid.Empty, so every project without a GUID looks in
        // the same legacy folder; the host-key check in TryMigrateLegacyDatabase keeps that shared
        // file from being claimed by a different model.
        var legacyGuidPath = Path.Combine(appRoot, (projectGuid ?? Guid.Empty).ToString("N"), ProjectStateFileName);
        TryMigrateLegacyDatabase(legacyGuidPath, centralDatabasePath, hostKey);

        // Model-local candidates are only tried when a model path is known; an empty or whitespace
        // path, or one with no directory part, skips both of them.
        if (!string.IsNullOrWhiteSpace(hostModelPath))
        {
            var modelFolder = Path.GetDirectoryName(hostModelPath);
            if (!string.IsNullOrWhiteSpace(modelFolder))
            {
                var localRoot = Path.Combine(modelFolder, ".Lormetra", "WhatsChanged");
                var localProjectPath = Path.Combine(localRoot, projectFolder, ProjectStateFileName);
                // Older flat layout with no per-project folder, which every model in the same
                // directory would share; the host-key check decides which model may take it.
                var oldLocalPath = Path.Combine(localRoot, ProjectStateFileName);
                TryMigrateLegacyDatabase(localProjectPath, centralDatabasePath, hostKey);
                TryMigrateLegacyDatabase(oldLocalPath, centralDatabasePath, hostKey);
            }
        }

        return centralDatabasePath;
    }

    /// <summary>
    /// Moves a legacy database to newPath only when newPath is absent, the legacy file exists, and
    /// the legacy file names exactly one host document key that equals expectedHostKey by ordinal
    /// comparison. Zero keys, several keys or a different key leave the file where it is. Every
    /// exception is swallowed, so GetDatabasePath carries on and returns the central path either
    /// way.
    /// </summary>
    private void TryMigrateLegacyDatabase(string legacyPath, string newPath, string expectedHostKey)
    {
        if (File.Exists(newPath) || !File.Exists(legacyPath))
            return;

        try
        {
            SqliteBootstrap.EnsureInitialized();
            // A legacy file lacking the Documents table, or lacking ElementBaseline when no host
            // rows exist, makes this read throw, and the catch below then leaves the file
            // unmigrated.
            var keys = ReadHostDocumentKeysSync(legacyPath);
            if (keys.Count != 1 || !string.Equals(keys[0], expectedHostKey, StringComparison.Ordinal))
                return;

            var dir = Path.GetDirectoryName(newPath);
            if (!string.IsNullOrWhiteSpace(dir))
                Directory.CreateDirectory(dir);

            // Microsoft.Data.Sqlite pools connections and keeps their file handles open after
            // disposal, including the one just used to read the keys. Clearing every pool releases
            // those handles before the file is moved.
            SqliteConnection.ClearAllPools();
            File.Move(legacyPath, newPath);
            // The write-ahead log and shared-memory sidecars are moved alongside the main file; a
            // sidecar that is missing, or already present at the destination, is skipped.
            TryMoveIfExists(legacyPath + "-wal", newPath + "-wal");
            TryMoveIfExists(legacyPath + "-shm", newPath + "-shm");
            // Goes through InitializeAsync on the moved file, which also upgrades its schema, then
            // records the host key in AppState for GetHostDocumentKeyAsync. It blocks on the task
            // because GetDatabasePath is synchronous.
            SetHostDocumentKeyAsync(newPath, expectedHostKey).GetAwaiter().GetResult();
        }
        catch
        {
            // Keep legacy file in place if migration cannot run.
        }
    }

    /// <summary>
    /// Never overwrites an existing destination and swallows move errors, so a sidecar that cannot
    /// be moved simply stays at the legacy path.
    /// </summary>
    private static void TryMoveIfExists(string source, string destination)
    {
        if (!File.Exists(source) || File.Exists(destination))
            return;

        try
        {
            File.Move(source, destination);
        }
        catch
        {
            // Auxiliary WAL files are safe to leave when the connection has closed cleanly.
        }
    }

    /// <summary>
    /// Synchronous twin of GetHostDocumentKeysInBaselineAsync, used only during migration. It does
    /// not call InitializeAsync, so the legacy file's schema is left as it is while it is being
    /// inspected.
    /// </summary>
    private static IReadOnlyList<string> ReadHostDocumentKeysSync(string databasePath)
    {
        using var connection = CreateConnection(databasePath);
        connection.Open();

        var keys = new List<string>();
        using (var command = connection.CreateCommand())
        {
            command.CommandText =
                """
                SELECT DocumentKey FROM Documents
                WHERE IsHost = 1
                """;
            using var reader = command.ExecuteReader();
            while (reader.Read())
                keys.Add(reader.GetString(0));
        }

        // Rows in Documents marked IsHost take precedence; the element-table guess below runs only
        // when none exist.
        if (keys.Count > 0)
            return keys;

        // Infers host documents from element rows whose key starts with host:. SQLite's LIKE
        // ignores ASCII case here, and DISTINCT collapses the many element rows of one document
        // into a single key. A host document with no element rows cannot be found this way.
        using var inferred = connection.CreateCommand();
        inferred.CommandText =
            """
            SELECT DISTINCT DocumentKey FROM ElementBaseline
            WHERE DocumentKey LIKE 'host:%'
            """;
        using var inferredReader = inferred.ExecuteReader();
        while (inferredReader.Read())
            keys.Add(inferredReader.GetString(0));

        return keys;
    }

    /// <summary>
    /// Idempotent because every statement uses IF NOT EXISTS, so it can run on each public call and
    /// creates the folder, file and tables on first use. It opens and disposes its own connection,
    /// separate from the one the calling method opens afterwards.
    /// </summary>
    public async Task InitializeAsync(string databasePath, CancellationToken cancellationToken = default)
    {
        SqliteBootstrap.EnsureInitialized();

        // Opening a connection creates a missing database file but not missing folders, so the
        // directory tree is created first.
        var directory = Path.GetDirectoryName(databasePath);
        if (!string.IsNullOrWhiteSpace(directory))
            Directory.CreateDirectory(directory);

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        // WAL journal mode is recorded in the database file itself, so it stays in effect for
        // later connections and produces the -wal and -shm sidecars that migration moves.
        command.CommandText =
            """
            PRAGMA journal_mode=WAL;

            CREATE TABLE IF NOT EXISTS Documents (
                DocumentKey TEXT PRIMARY KEY,
                DisplayName TEXT NOT NULL,
                IsHost INTEGER NOT NULL,
                FileFingerprint TEXT NOT NULL,
                LastCapturedAt TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS ElementBaseline (
                DocumentKey TEXT NOT NULL,
                UniqueId TEXT NOT NULL,
                Category TEXT NOT NULL,
                FamilyName TEXT NOT NULL,
                TypeName TEXT NOT NULL,
                Level TEXT NOT NULL,
                Phase TEXT NOT NULL,
                GeometryFingerprint TEXT NOT NULL,
                ParameterFingerprint TEXT NOT NULL,
                ParametersJson TEXT NOT NULL DEFAULT '{}',
                RawParametersJson TEXT NOT NULL DEFAULT '{}',
                ElementId INTEGER NOT NULL DEFAULT 0,
                LocationX REAL NOT NULL,
                LocationY REAL NOT NULL,
                LocationZ REAL NOT NULL,
                Rotation REAL NOT NULL,
                DisplayLabel TEXT NOT NULL,
                BBoxMinX REAL NOT NULL DEFAULT 0,
                BBoxMinY REAL NOT NULL DEFAULT 0,
                BBoxMinZ REAL NOT NULL DEFAULT 0,
                BBoxMaxX REAL NOT NULL DEFAULT 0,
                BBoxMaxY REAL NOT NULL DEFAULT 0,
                BBoxMaxZ REAL NOT NULL DEFAULT 0,
                PRIMARY KEY (DocumentKey, UniqueId)
            );

            CREATE INDEX IF NOT EXISTS IX_ElementBaseline_DocumentKey
                ON ElementBaseline (DocumentKey);

            CREATE TABLE IF NOT EXISTS BaselineMetadata (
                DocumentKey TEXT PRIMARY KEY,
                AcceptedAt TEXT NOT NULL,
                SchemaVersion INTEGER NOT NULL
            );

            -- Last full scan, promoted to the baseline by Mark as reviewed when the model is unchanged.
            CREATE TABLE IF NOT EXISTS SnapshotDocuments (
                DocumentKey TEXT PRIMARY KEY,
                DisplayName TEXT NOT NULL,
                IsHost INTEGER NOT NULL,
                FileFingerprint TEXT NOT NULL,
                LastCapturedAt TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS SnapshotElements (
                DocumentKey TEXT NOT NULL,
                UniqueId TEXT NOT NULL,
                Category TEXT NOT NULL,
                FamilyName TEXT NOT NULL,
                TypeName TEXT NOT NULL,
                Level TEXT NOT NULL,
                Phase TEXT NOT NULL,
                GeometryFingerprint TEXT NOT NULL,
                ParameterFingerprint TEXT NOT NULL,
                ParametersJson TEXT NOT NULL DEFAULT '{}',
                RawParametersJson TEXT NOT NULL DEFAULT '{}',
                ElementId INTEGER NOT NULL DEFAULT 0,
                LocationX REAL NOT NULL,
                LocationY REAL NOT NULL,
                LocationZ REAL NOT NULL,
                Rotation REAL NOT NULL,
                DisplayLabel TEXT NOT NULL,
                BBoxMinX REAL NOT NULL DEFAULT 0,
                BBoxMinY REAL NOT NULL DEFAULT 0,
                BBoxMinZ REAL NOT NULL DEFAULT 0,
                BBoxMaxX REAL NOT NULL DEFAULT 0,
                BBoxMaxY REAL NOT NULL DEFAULT 0,
                BBoxMaxZ REAL NOT NULL DEFAULT 0,
                PRIMARY KEY (DocumentKey, UniqueId)
            );

            CREATE TABLE IF NOT EXISTS AppState (
                Key TEXT PRIMARY KEY,
                Value TEXT NOT NULL
            );
            """;

        // CREATE TABLE IF NOT EXISTS leaves an existing table unchanged, so files whose
        // ElementBaseline predates the newer columns are brought up to date separately.
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        await MigrateSchemaAsync(connection, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Adds missing ElementBaseline columns one check at a time. SQLite only accepts ADD COLUMN
    /// with NOT NULL when a non-null default is given, so existing rows receive '{}' or 0. Each
    /// ALTER is wrapped so that a SqliteException, raised when another connection added the column
    /// between the check and the ALTER, does not abort the rest. SnapshotElements is created with
    /// every column already and is not checked here.
    /// </summary>
    private static async Task MigrateSchemaAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        // AppState is also in the main creation script; repeating it with IF NOT EXISTS costs
        // nothing and guarantees the table before the column checks.
        await EnsureAppStateTableAsync(connection, cancellationToken).ConfigureAwait(false);

        if (!await ColumnExistsAsync(connection, BaselineElementsTable, "ParametersJson", cancellationToken).ConfigureAwait(false))
        {
            try
            {
                await using var migrate = connection.CreateCommand();
                migrate.CommandText =
                    """
                    ALTER TABLE ElementBaseline ADD COLUMN ParametersJson TEXT NOT NULL DEFAULT '{}';
                    """;
                await migrate.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException)
            {
                // A parallel initializer may have added this v2 column already.
            }
        }

        if (!await ColumnExistsAsync(connection, BaselineElementsTable, "RawParametersJson", cancellationToken).ConfigureAwait(false))
        {
            try
            {
                await using var migrate = connection.CreateCommand();
                migrate.CommandText =
                    "ALTER TABLE ElementBaseline ADD COLUMN RawParametersJson TEXT NOT NULL DEFAULT '{}'";
                await migrate.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException)
            {
                // Concurrent initialization may have won the race.
            }
        }

        if (!await ColumnExistsAsync(connection, BaselineElementsTable, "ElementId", cancellationToken).ConfigureAwait(false))
        {
            try
            {
                await using var migrate = connection.CreateCommand();
                migrate.CommandText =
                    "ALTER TABLE ElementBaseline ADD COLUMN ElementId INTEGER NOT NULL DEFAULT 0";
                await migrate.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException)
            {
                // Concurrent initialization may have won the race.
            }
        }

        // Only BBoxMinX is checked for the six box columns, and each ALTER then runs in its own
        // try block, so a column that already exists does not stop the others. For example, with
        // BBoxMinX missing but BBoxMinY present, the BBoxMinY ALTER fails and is skipped while the
        // other five are added.
        if (!await ColumnExistsAsync(connection, BaselineElementsTable, "BBoxMinX", cancellationToken).ConfigureAwait(false))
        {
            string[] v3Columns =
            {
                "ALTER TABLE ElementBaseline ADD COLUMN BBoxMinX REAL NOT NULL DEFAULT 0",
                "ALTER TABLE ElementBaseline ADD COLUMN BBoxMinY REAL NOT NULL DEFAULT 0",
                "ALTER TABLE ElementBaseline ADD COLUMN BBoxMinZ REAL NOT NULL DEFAULT 0",
                "ALTER TABLE ElementBaseline ADD COLUMN BBoxMaxX REAL NOT NULL DEFAULT 0",
                "ALTER TABLE ElementBaseline ADD COLUMN BBoxMaxY REAL NOT NULL DEFAULT 0",
                "ALTER TABLE ElementBaseline ADD COLUMN BBoxMaxZ REAL NOT NULL DEFAULT 0"
            };

            foreach (var sql in v3Columns)
            {
                try
                {
                    await using var migrate = connection.CreateCommand();
                    migrate.CommandText = sql;
                    await migrate.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (SqliteException)
                {
                    // Concurrent initialization may have won the race.
                }
            }
        }
    }

    /// <summary>
    /// Same definition as AppState in InitializeAsync, so either statement may be the one that
    /// creates it.
    /// </summary>
    private static async Task EnsureAppStateTableAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "CREATE TABLE IF NOT EXISTS AppState (\n    Key TEXT PRIMARY KEY,\n    Value TEXT NOT NULL\n);";
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    private static async Task<bool> ColumnExistsAsync(
        SqliteConnection connection,
        string table,
        string column,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = $"PRAGMA table_info({table})";
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            if (string.Equals(reader.GetString(1), column, StringComparison.Ordinal))
                return true;
        }

        return false;
    }

    /// <summary>
    /// True when ElementBaseline holds at least one row for any document. The File.Exists check
    /// avoids creating an empty file, since opening a connection to a missing path creates it. No
    /// schema setup runs here.
    /// </summary>
    public async Task<bool> HasBaselineAsync(string databasePath, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(databasePath))
            return false;

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(1) FROM ElementBaseline";
        var result = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(result) > 0;
    }

    public async Task<IReadOnlyList<ElementBaseline>> LoadBaselineAsync(
        string databasePath,
        IReadOnlyCollection<string>? documentKeys = null,
        CancellationToken cancellationToken = default)
    {
        var items = new List<ElementBaseline>();

        if (!File.Exists(databasePath))
            return items;

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        // Null or empty documentKeys selects every row; otherwise only rows whose DocumentKey is
        // in the list are returned. A missing file has already returned an empty list above.
        if (documentKeys is { Count: > 0 })
        {
            // Builds one numbered parameter per key, so three keys give IN ($k0, $k1, $k2). The
            // values are bound below by enumerating the same collection in the same order, keeping
            // names and values aligned. Duplicate keys just repeat a value in the list.
            var placeholders = string.Join(", ", documentKeys.Select((_, i) => $"$k{i}"));
            command.CommandText =
                $"""
                SELECT DocumentKey, UniqueId, Category, FamilyName, TypeName, Level, Phase,
                       GeometryFingerprint, ParameterFingerprint, ParametersJson,
                       LocationX, LocationY, LocationZ, Rotation, DisplayLabel,
                       BBoxMinX, BBoxMinY, BBoxMinZ, BBoxMaxX, BBoxMaxY, BBoxMaxZ,
                       RawParametersJson, ElementId
                FROM ElementBaseline
                WHERE DocumentKey IN ({placeholders})
                """;

            var index = 0;
            foreach (var key in documentKeys)
                command.Parameters.AddWithValue($"$k{index++}", key);
        }
        else
        {
            command.CommandText =
                """
                SELECT DocumentKey, UniqueId, Category, FamilyName, TypeName, Level, Phase,
                       GeometryFingerprint, ParameterFingerprint, ParametersJson,
                       LocationX, LocationY, LocationZ, Rotation, DisplayLabel,
                       BBoxMinX, BBoxMinY, BBoxMinZ, BBoxMaxX, BBoxMaxY, BBoxMaxZ,
                       RawParametersJson, ElementId
                FROM ElementBaseline
                """;
        }

        // Values are read by ordinal, so these positions must follow the select list: 9 and 21 are
        // the parameter JSON columns, 15 to 20 the bounding box and 22 the element id.
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            // Columns that schema migration can add are read with null checks, falling back to 0
            // or to a null handed to ParameterSnapshot.Deserialize; the original columns are read
            // directly.
            items.Add(new ElementBaseline
            {
                DocumentKey = reader.GetString(0),
                UniqueId = reader.GetString(1),
                Category = reader.GetString(2),
                FamilyName = reader.GetString(3),
                TypeName = reader.GetString(4),
                Level = reader.GetString(5),
                Phase = reader.GetString(6),
                GeometryFingerprint = reader.GetString(7),
                ParameterFingerprint = reader.GetString(8),
                Parameters = ParameterSnapshot.Deserialize(reader.IsDBNull(9) ? null : reader.GetString(9)),
                LocationX = reader.GetDouble(10),
                LocationY = reader.GetDouble(11),
                LocationZ = reader.GetDouble(12),
                Rotation = reader.GetDouble(13),
                DisplayLabel = reader.GetString(14),
                BBoxMinX = reader.IsDBNull(15) ? 0 : reader.GetDouble(15),
                BBoxMinY = reader.IsDBNull(16) ? 0 : reader.GetDouble(16),
                BBoxMinZ = reader.IsDBNull(17) ? 0 : reader.GetDouble(17),
                BBoxMaxX = reader.IsDBNull(18) ? 0 : reader.GetDouble(18),
                BBoxMaxY = reader.IsDBNull(19) ? 0 : reader.GetDouble(19),
                BBoxMaxZ = reader.IsDBNull(20) ? 0 : reader.GetDouble(20),
                RawParameters = ParameterSnapshot.Deserialize(reader.IsDBNull(21) ? null : reader.GetString(21)),
                ElementId = reader.IsDBNull(22) ? 0 : reader.GetInt64(22)
            });
        }

        return items;
    }

    /// <summary>
    /// Maps each baseline document key to the FileFingerprint stored for it in Documents; snapshot
    /// rows are not included. DocumentKey is the primary key, so no entry is overwritten, and the
    /// map uses the default case-sensitive comparer.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, string>> LoadDocumentFingerprintsAsync(
        string databasePath,
        CancellationToken cancellationToken = default)
    {
        var map = new Dictionary<string, string>();

        if (!File.Exists(databasePath))
            return map;

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT DocumentKey, FileFingerprint FROM Documents";
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            map[reader.GetString(0)] = reader.GetString(1);

        return map;
    }

    /// <summary>
    /// Same shape as LoadDocumentFingerprintsAsync, mapping each baseline document key to its
    /// DisplayName; a missing file gives an empty map.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, string>> LoadDocumentNamesAsync(
        string databasePath,
        CancellationToken cancellationToken = default)
    {
        var map = new Dictionary<string, string>();

        if (!File.Exists(databasePath))
            return map;

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT DocumentKey, DisplayName FROM Documents";
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            map[reader.GetString(0)] = reader.GetString(1);

        return map;
    }

    /// <summary>
    /// Replaces the whole baseline in one transaction. All documents, elements and metadata are
    /// deleted first, then each capture is inserted with the same UTC timestamp. An empty captures
    /// list leaves an empty baseline. The snapshot tables are not touched.
    /// </summary>
    public async Task ReplaceBaselineAsync(
        string databasePath,
        IReadOnlyList<DocumentCapture> captures,
        CancellationToken cancellationToken = default)
    {
        // Schema setup runs on its own connection before this one opens, so every table exists
        // when the transaction begins.
        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        // BeginTransactionAsync returns the base DbTransaction; the cast gives the
        // SqliteTransaction assigned to each command below. Microsoft.Data.Sqlite rejects a
        // command on a connection with a pending transaction unless that transaction is set on the
        // command.
        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            await using var clearElements = connection.CreateCommand();
            clearElements.Transaction = transaction;
            clearElements.CommandText = "DELETE FROM ElementBaseline";
            await clearElements.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

            await using var clearDocs = connection.CreateCommand();
            clearDocs.Transaction = transaction;
            clearDocs.CommandText = "DELETE FROM Documents";
            await clearDocs.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

            await using var clearMeta = connection.CreateCommand();
            clearMeta.Transaction = transaction;
            clearMeta.CommandText = "DELETE FROM BaselineMetadata";
            await clearMeta.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

            // Round-trip O format of a UTC time gives fixed-width ISO 8601 text ending in Z, which
            // GetLatestBaselineAcceptedAtAsync depends on when it sorts these strings.
            var now = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture);

            // Plain inserts are used because the tables were just emptied; two captures with the
            // same DocumentKey violate the primary key and roll back the whole replacement.
            foreach (var doc in captures)
            {
                await InsertDocumentAsync(connection, transaction, doc, now, cancellationToken, BaselineDocumentsTable).ConfigureAwait(false);
                await InsertElementsAsync(connection, transaction, doc, cancellationToken, BaselineElementsTable).ConfigureAwait(false);
                await InsertMetadataAsync(connection, transaction, doc.DocumentKey, now, cancellationToken).ConfigureAwait(false);
            }

            // Marks the stored baseline as captured with the current parameter capture version,
            // which GetParameterCaptureVersionAsync reads back.
            await UpsertAppStateAsync(connection, transaction, ParameterCaptureVersionKey, BaselineMetadata.CurrentParameterCaptureVersion.ToString(CultureInfo.InvariantCulture), cancellationToken).ConfigureAwait(false);

            // Only the first host capture is recorded; when no capture is a host, the previous
            // HostDocumentKey value stays in AppState.
            var host = captures.FirstOrDefault(c => c.IsHost);
            if (host is not null)
                await UpsertAppStateAsync(connection, transaction, HostDocumentKeyStateKey, host.DocumentKey, cancellationToken).ConfigureAwait(false);

            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Rolling back before rethrowing means a failed replacement leaves the previous
            // baseline fully intact.
            await transaction.RollbackAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Separates three cases: no file gives 0, a file with no stored or parseable value gives 1,
    /// and otherwise the stored integer is returned. It also calls InitializeAsync, so an existing
    /// file's schema may be upgraded as a side effect.
    /// </summary>
    public async Task<int> GetParameterCaptureVersionAsync(string databasePath, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(databasePath))
            return 0;

        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);
        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT Value FROM AppState WHERE Key = $Key";
        command.Parameters.AddWithValue("$Key", ParameterCaptureVersionKey);
        var result = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        // ExecuteScalar yields null when no AppState row exists for the key, and the cast maps any
        // non-text value to null as well.
        var text = result as string;
        return text is not null && int.TryParse(
            text,
            NumberStyles.Integer,
            CultureInfo.InvariantCulture,
            out var version)
            ? version
            : 1;
    }

    /// <summary>
    /// Creates the database and schema if needed through InitializeAsync, then upserts the value on
    /// its own connection outside any transaction.
    /// </summary>
    public async Task SetParameterCaptureVersionAsync(
        string databasePath,
        int version,
        CancellationToken cancellationToken = default)
    {
        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);
        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText =
            """
            INSERT INTO AppState (Key, Value)
            VALUES ($Key, $Value)
            ON CONFLICT(Key) DO UPDATE SET Value = excluded.Value
            """;
        command.Parameters.AddWithValue("$Key", ParameterCaptureVersionKey);
        command.Parameters.AddWithValue("$Value", version.ToString(CultureInfo.InvariantCulture));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the newest AcceptedAt across all documents, or null when the file, the rows or a
    /// parseable value are missing. Sorting the text works because every writer in this class
    /// stores UTC in the fixed-width O format, where string order equals time order.
    /// </summary>
    public async Task<DateTime?> GetLatestBaselineAcceptedAtAsync(string databasePath, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(databasePath))
            return null;

        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);
        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText =
            """
            SELECT AcceptedAt
            FROM BaselineMetadata
            ORDER BY AcceptedAt DESC
            LIMIT 1
            """;
        var result = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        if (result is not string text || string.IsNullOrWhiteSpace(text))
            return null;

        // RoundtripKind keeps the UTC kind carried by the trailing Z, and text that fails to parse
        // gives null rather than an exception.
        return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var acceptedAt)
            ? acceptedAt
            : null;
    }

    /// <summary>
    /// Blank or whitespace values are reported as null, the same as a missing row or a missing
    /// file.
    /// </summary>
    public async Task<string?> GetHostDocumentKeyAsync(string databasePath, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(databasePath))
            return null;

        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);
        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT Value FROM AppState WHERE Key = $Key";
        command.Parameters.AddWithValue("$Key", HostDocumentKeyStateKey);
        var result = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return result is string text && !string.IsNullOrWhiteSpace(text) ? text : null;
    }

    /// <summary>
    /// Runs on its own connection outside any transaction. Migration uses it to stamp a moved file,
    /// and it overwrites any existing value.
    /// </summary>
    public async Task SetHostDocumentKeyAsync(string databasePath, string hostDocumentKey, CancellationToken cancellationToken = default)
    {
        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);
        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText =
            """
            INSERT INTO AppState (Key, Value)
            VALUES ($Key, $Value)
            ON CONFLICT(Key) DO UPDATE SET Value = excluded.Value
            """;
        command.Parameters.AddWithValue("$Key", HostDocumentKeyStateKey);
        command.Parameters.AddWithValue("$Value", hostDocumentKey);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Same two-step lookup as ReadHostDocumentKeysSync, host rows in Documents first and element
    /// keys starting with host: as the fallback, so the two queries should change together. Callers
    /// can receive zero, one or several keys.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetHostDocumentKeysInBaselineAsync(
        string databasePath,
        CancellationToken cancellationToken = default)
    {
        if (!File.Exists(databasePath))
            return Array.Empty<string>();

        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);
        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        var keys = new List<string>();
        await using (var command = connection.CreateCommand())
        {
            command.CommandText =
                """
                SELECT DocumentKey FROM Documents
                WHERE IsHost = 1
                """;
            await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                keys.Add(reader.GetString(0));
        }

        if (keys.Count > 0)
            return keys;

        await using (var command = connection.CreateCommand())
        {
            command.CommandText =
                """
                SELECT DISTINCT DocumentKey FROM ElementBaseline
                WHERE DocumentKey LIKE 'host:%'
                """;
            await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                keys.Add(reader.GetString(0));
        }

        return keys;
    }

    /// <summary>
    /// Built from element rows, so a document listed in Documents but with no elements is absent
    /// from the set. The HashSet uses the default case-sensitive comparer, and no schema setup runs
    /// here.
    /// </summary>
    public async Task<ICollection<string>> GetBaselineDocumentKeysAsync(
        string databasePath, CancellationToken cancellationToken = default)
    {
        var keys = new HashSet<string>();
        if (!File.Exists(databasePath))
            return keys;

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT DISTINCT DocumentKey FROM ElementBaseline";
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            keys.Add(reader.GetString(0));

        return keys;
    }

    /// <summary>
    /// Updates only the documents in captures and leaves every other baseline document as it is.
    /// Each document's row and metadata are upserted, and its element rows are deleted and
    /// reinserted. An empty list returns before any file or schema work. If one DocumentKey appears
    /// twice, the later capture's elements win because the delete runs again for it.
    /// </summary>
    public async Task MergeDocumentBaselineAsync(
        string databasePath,
        IReadOnlyList<DocumentCapture> captures,
        CancellationToken cancellationToken = default)
    {
        if (captures.Count == 0)
            return;

        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            var now = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture);

            foreach (var doc in captures)
            {
                await UpsertDocumentAsync(connection, transaction, doc, now, cancellationToken).ConfigureAwait(false);

                await using var clearElements = connection.CreateCommand();
                clearElements.Transaction = transaction;
                clearElements.CommandText =
                    "DELETE FROM ElementBaseline WHERE DocumentKey = $DocumentKey";
                clearElements.Parameters.AddWithValue("$DocumentKey", doc.DocumentKey);
                await clearElements.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

                await InsertElementsAsync(connection, transaction, doc, cancellationToken, BaselineElementsTable).ConfigureAwait(false);
                await UpsertMetadataAsync(connection, transaction, doc.DocumentKey, now, cancellationToken).ConfigureAwait(false);
            }

            // The capture version is refreshed, but unlike ReplaceBaselineAsync the
            // HostDocumentKey entry is not touched here.
            await UpsertAppStateAsync(connection, transaction, ParameterCaptureVersionKey, BaselineMetadata.CurrentParameterCaptureVersion.ToString(CultureInfo.InvariantCulture), cancellationToken).ConfigureAwait(false);
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            await transaction.RollbackAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Patches one document's baseline element by element. Rows for every deleted id and every
    /// upserted id are removed first, then the upserts are inserted, so each upsert becomes a
    /// delete followed by an insert with no primary key clash. For example, upserts A and B with C
    /// deleted removes C, A and B, then inserts A and B. Ids absent from the table delete nothing.
    /// Two upserts with the same UniqueId make the second insert fail and roll back the whole
    /// change.
    /// </summary>
    public async Task ApplyElementChangesAsync(
        string databasePath,
        DocumentCapture document,
        IReadOnlyList<ElementCapture> upserts,
        IReadOnlyCollection<string> deletedUniqueIds,
        CancellationToken cancellationToken = default)
    {
        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            var now = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture);
            await UpsertDocumentAsync(connection, transaction, document, now, cancellationToken).ConfigureAwait(false);

            await using (var delete = connection.CreateCommand())
            {
                delete.Transaction = transaction;
                delete.CommandText = "DELETE FROM ElementBaseline WHERE DocumentKey = $DocumentKey AND UniqueId = $UniqueId";
                delete.Parameters.AddWithValue("$DocumentKey", document.DocumentKey);
                // One command is reused for every delete; only the UniqueId value changes per
                // iteration, while the document key stays bound.
                var pUid = delete.Parameters.Add("$UniqueId", SqliteType.Text);

                foreach (var uid in deletedUniqueIds.Concat(upserts.Select(e => e.UniqueId)))
                {
                    pUid.Value = uid;
                    await delete.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            // A copy of the document holding only the upserts, so InsertElementsAsync writes just
            // the changed elements under the same document key.
            var changedDoc = new DocumentCapture
            {
                DocumentKey = document.DocumentKey,
                DisplayName = document.DisplayName,
                IsHost = document.IsHost,
                FileFingerprint = document.FileFingerprint,
                Elements = upserts
            };

            await InsertElementsAsync(connection, transaction, changedDoc, cancellationToken, BaselineElementsTable).ConfigureAwait(false);
            await UpsertMetadataAsync(connection, transaction, document.DocumentKey, now, cancellationToken).ConfigureAwait(false);
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            await transaction.RollbackAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Stages a full scan without touching the baseline. The previous snapshot and its token are
    /// cleared, the captures are written to the snapshot tables, and a fresh token is stored and
    /// returned. On success the result is never null, and only the newest token can later be
    /// promoted.
    /// </summary>
    public async Task<string?> SaveScanSnapshotAsync(
        string databasePath,
        IReadOnlyList<DocumentCapture> captures,
        CancellationToken cancellationToken = default)
    {
        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            await ClearScanSnapshotAsync(connection, transaction, cancellationToken).ConfigureAwait(false);

            var now = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture);
            foreach (var doc in captures)
            {
                await InsertDocumentAsync(connection, transaction, doc, now, cancellationToken, SnapshotDocumentsTable).ConfigureAwait(false);
                await InsertElementsAsync(connection, transaction, doc, cancellationToken, SnapshotElementsTable).ConfigureAwait(false);
            }

            // A new GUID for every save, so a token handed out for an earlier snapshot no longer
            // matches once another scan is saved.
            var snapshotId = Guid.NewGuid().ToString("N");
            await UpsertAppStateAsync(connection, transaction, ScanSnapshotIdStateKey, snapshotId, cancellationToken)
                .ConfigureAwait(false);

            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            return snapshotId;
        }
        catch (Exception)
        {
            await transaction.RollbackAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Swaps the baseline for the staged snapshot when snapshotId equals the stored token. On a
    /// mismatch it rolls back and returns null, which includes the case where no snapshot is
    /// stored. Otherwise it returns the number of snapshot element rows copied into the baseline.
    /// </summary>
    public async Task<int?> PromoteScanSnapshotAsync(string databasePath, string snapshotId, CancellationToken cancellationToken = default)
    {
        await InitializeAsync(databasePath, cancellationToken).ConfigureAwait(false);

        await using var connection = CreateConnection(databasePath);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // A missing row or a non-text value reads as null, which never matches a non-null
            // snapshotId.
            var stored = await ScalarAsync(connection, transaction, "SELECT Value FROM AppState WHERE Key = 'ScanSnapshotId'", cancellationToken)
                .ConfigureAwait(false) as string;
            if (!string.Equals(stored, snapshotId, StringComparison.Ordinal))
            {
                await transaction.RollbackAsync(cancellationToken).ConfigureAwait(false);
                return null;
            }

            // From here the steps mirror ReplaceBaselineAsync, but the rows are copied inside
            // SQLite with INSERT ... SELECT instead of passing through .NET.
            await ExecuteNonQueryAsync(connection, transaction, "DELETE FROM ElementBaseline", cancellationToken)
                .ConfigureAwait(false);
            await ExecuteNonQueryAsync(connection, transaction, "DELETE FROM Documents", cancellationToken)
                .ConfigureAwait(false);
            await ExecuteNonQueryAsync(connection, transaction, "DELETE FROM BaselineMetadata", cancellationToken)
                .ConfigureAwait(false);

            await ExecuteNonQueryAsync(
                connection,
                transaction,
                """
                INSERT INTO Documents (DocumentKey, DisplayName, IsHost, FileFingerprint, LastCapturedAt)
                SELECT DocumentKey, DisplayName, IsHost, FileFingerprint, LastCapturedAt FROM SnapshotDocuments
                """,
                cancellationToken).ConfigureAwait(false);

            // ElementColumns appears on both sides, so the copy maps columns by name order rather
            // than relying on the physical column order of either table.
            await ExecuteNonQueryAsync(
                connection,
                transaction,
                $"""
                INSERT INTO ElementBaseline ({ElementColumns})
                SELECT {ElementColumns} FROM SnapshotElements
                """,
                cancellationToken).ConfigureAwait(false);

            // Adds one metadata row per snapshot document, all with the same AcceptedAt and the
            // current capture version.
            await using (var metadata = connection.CreateCommand())
            {
                metadata.Transaction = transaction;
                metadata.CommandText =
                    """
                    INSERT INTO BaselineMetadata (DocumentKey, AcceptedAt, SchemaVersion)
                    SELECT DocumentKey, $AcceptedAt, $SchemaVersion FROM SnapshotDocuments
                    """;
                metadata.Parameters.AddWithValue("$AcceptedAt", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
                metadata.Parameters.AddWithValue("$SchemaVersion", BaselineMetadata.CurrentParameterCaptureVersion);
                await metadata.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }

            await UpsertAppStateAsync(connection, transaction, ParameterCaptureVersionKey, BaselineMetadata.CurrentParameterCaptureVersion.ToString(CultureInfo.InvariantCulture), cancellationToken).ConfigureAwait(false);

            // The host key is updated only when the snapshot contains a host document; otherwise
            // the stored value is left as it was.
            var hostInSnapshot = await ScalarAsync(connection, transaction, "SELECT DocumentKey FROM SnapshotDocuments WHERE IsHost = 1 LIMIT 1", cancellationToken).ConfigureAwait(false) as string;
            if (hostInSnapshot is not null)
            {
                await UpsertAppStateAsync(connection, transaction, HostDocumentKeyStateKey, hostInSnapshot, cancellationToken).ConfigureAwait(false);
            }

            // Counted before the snapshot is cleared below. COUNT returns a 64-bit integer, which
            // is converted to int here.
            var count = Convert.ToInt32(
                await ScalarAsync(connection, transaction, "SELECT COUNT(*) FROM SnapshotElements", cancellationToken).ConfigureAwait(false),
                CultureInfo.InvariantCulture);

            // Clearing the snapshot and its token inside the same transaction means a second
            // promote with the same token finds no stored value and returns null.
            await ClearScanSnapshotAsync(connection, transaction, cancellationToken).ConfigureAwait(false);
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            return count;
        }
        catch (Exception)
        {
            await transaction.RollbackAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Runs inside the caller's transaction, so a failed save or promote also restores the previous
    /// snapshot and its token.
    /// </summary>
    private static async Task ClearScanSnapshotAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        CancellationToken cancellationToken)
    {
        await ExecuteNonQueryAsync(connection, transaction, "DELETE FROM SnapshotElements", cancellationToken).ConfigureAwait(false);
        await ExecuteNonQueryAsync(connection, transaction, "DELETE FROM SnapshotDocuments", cancellationToken).ConfigureAwait(false);
        await ExecuteNonQueryAsync(connection, transaction, "DELETE FROM AppState WHERE Key = 'ScanSnapshotId'", cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null when the query yields no row, which callers treat as a missing value.
    /// </summary>
    private static async Task<object?> ScalarAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        string sql,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        return await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes every element of doc into table with a single command whose typed parameters are
    /// created once and refilled for each element. These are plain inserts, so an existing row with
    /// the same DocumentKey and UniqueId makes it throw, and callers clear the table or the
    /// affected rows first. Every row takes doc.DocumentKey rather than a key from the element, and
    /// an empty Elements list writes nothing.
    /// </summary>
    private static async Task InsertElementsAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        DocumentCapture doc,
        CancellationToken cancellationToken,
        string table = "ElementBaseline")
    {
        await using var insert = connection.CreateCommand();
        insert.Transaction = transaction;
        insert.CommandText =
            $"""
            INSERT INTO {table} ({ElementColumns})
             VALUES (
                $DocumentKey, $UniqueId, $Category, $FamilyName, $TypeName, $Level, $Phase,
                $GeometryFingerprint, $ParameterFingerprint, $ParametersJson,
                $LocationX, $LocationY, $LocationZ, $Rotation, $DisplayLabel,
                $BBoxMinX, $BBoxMinY, $BBoxMinZ, $BBoxMaxX, $BBoxMaxY, $BBoxMaxZ, $RawParametersJson, $ElementId)
            """;

        var pDoc = insert.Parameters.Add("$DocumentKey", SqliteType.Text);
        var pUid = insert.Parameters.Add("$UniqueId", SqliteType.Text);
        var pCat = insert.Parameters.Add("$Category", SqliteType.Text);
        var pFam = insert.Parameters.Add("$FamilyName", SqliteType.Text);
        var pType = insert.Parameters.Add("$TypeName", SqliteType.Text);
        var pLevel = insert.Parameters.Add("$Level", SqliteType.Text);
        var pPhase = insert.Parameters.Add("$Phase", SqliteType.Text);
        var pGeo = insert.Parameters.Add("$GeometryFingerprint", SqliteType.Text);
        var pParam = insert.Parameters.Add("$ParameterFingerprint", SqliteType.Text);
        var pParamsJson = insert.Parameters.Add("$ParametersJson", SqliteType.Text);
        var pX = insert.Parameters.Add("$LocationX", SqliteType.Real);
        var pY = insert.Parameters.Add("$LocationY", SqliteType.Real);
        var pZ = insert.Parameters.Add("$LocationZ", SqliteType.Real);
        var pRot = insert.Parameters.Add("$Rotation", SqliteType.Real);
        var pLabel = insert.Parameters.Add("$DisplayLabel", SqliteType.Text);
        var pBMinX = insert.Parameters.Add("$BBoxMinX", SqliteType.Real);
        var pBMinY = insert.Parameters.Add("$BBoxMinY", SqliteType.Real);
        var pBMinZ = insert.Parameters.Add("$BBoxMinZ", SqliteType.Real);
        var pBMaxX = insert.Parameters.Add("$BBoxMaxX", SqliteType.Real);
        var pBMaxY = insert.Parameters.Add("$BBoxMaxY", SqliteType.Real);
        var pBMaxZ = insert.Parameters.Add("$BBoxMaxZ", SqliteType.Real);
        var pRawJson = insert.Parameters.Add("$RawParametersJson", SqliteType.Text);
        var pElementId = insert.Parameters.Add("$ElementId", SqliteType.Integer);

        foreach (var element in doc.Elements)
        {
            pDoc.Value = doc.DocumentKey;
            pUid.Value = element.UniqueId;
            pCat.Value = element.Category;
            pFam.Value = element.FamilyName;
            pType.Value = element.TypeName;
            pLevel.Value = element.Level;
            pPhase.Value = element.Phase;
            pGeo.Value = element.GeometryFingerprint;
            pParam.Value = element.ParameterFingerprint;
            // Parameter maps are stored as JSON text, which LoadBaselineAsync turns back into maps
            // with ParameterSnapshot.Deserialize.
            pParamsJson.Value = ParameterSnapshot.Serialize(element.Parameters);
            pX.Value = element.LocationX;
            pY.Value = element.LocationY;
            pZ.Value = element.LocationZ;
            pRot.Value = element.Rotation;
            pLabel.Value = element.DisplayLabel;
            pBMinX.Value = element.BBoxMinX;
            pBMinY.Value = element.BBoxMinY;
            pBMinZ.Value = element.BBoxMinZ;
            pBMaxX.Value = element.BBoxMaxX;
            pBMaxY.Value = element.BBoxMaxY;
            pBMaxZ.Value = element.BBoxMaxZ;
            pRawJson.Value = ParameterSnapshot.Serialize(element.RawParameters);
            pElementId.Value = element.ElementId;

            await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Insert-or-update of a Documents row keyed by DocumentKey that overwrites every other column.
    /// Merge and per-element changes use it because the row may already exist there.
    /// </summary>
    private static async Task UpsertDocumentAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        DocumentCapture doc,
        string now,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            """
            INSERT INTO Documents (DocumentKey, DisplayName, IsHost, FileFingerprint, LastCapturedAt)
            VALUES ($DocumentKey, $DisplayName, $IsHost, $FileFingerprint, $LastCapturedAt)
            ON CONFLICT(DocumentKey) DO UPDATE SET
                DisplayName = excluded.DisplayName,
                IsHost = excluded.IsHost,
                FileFingerprint = excluded.FileFingerprint,
                LastCapturedAt = excluded.LastCapturedAt
            """;

        command.Parameters.AddWithValue("$DocumentKey", doc.DocumentKey);
        command.Parameters.AddWithValue("$DisplayName", doc.DisplayName);
        // Stored as 0 or 1, matching the IsHost = 1 filters used by the host-key lookups and by
        // the promote step.
        command.Parameters.AddWithValue("$IsHost", doc.IsHost ? 1 : 0);
        command.Parameters.AddWithValue("$FileFingerprint", doc.FileFingerprint);
        command.Parameters.AddWithValue("$LastCapturedAt", now);

        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Insert-or-update of one document's metadata, stamping it with the given time and the current
    /// capture version, so the newest-accepted lookup sees per-document merges and patches.
    /// </summary>
    private static async Task UpsertMetadataAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        string documentKey,
        string now,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            """
            INSERT INTO BaselineMetadata (DocumentKey, AcceptedAt, SchemaVersion)
            VALUES ($DocumentKey, $AcceptedAt, $SchemaVersion)
            ON CONFLICT(DocumentKey) DO UPDATE SET
                AcceptedAt = excluded.AcceptedAt,
                SchemaVersion = excluded.SchemaVersion
            """;

        command.Parameters.AddWithValue("$DocumentKey", documentKey);
        command.Parameters.AddWithValue("$AcceptedAt", now);
        command.Parameters.AddWithValue("$SchemaVersion", BaselineMetadata.CurrentParameterCaptureVersion);

        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Plain insert used only after the target table has been cleared, so a duplicate DocumentKey
    /// throws and rolls back the caller's transaction. The table name is interpolated into the SQL.
    /// </summary>
    private static async Task InsertDocumentAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        DocumentCapture doc,
        string now,
        CancellationToken cancellationToken,
        string table = "Documents")
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            $"""
            INSERT INTO {table} (DocumentKey, DisplayName, IsHost, FileFingerprint, LastCapturedAt)
            VALUES ($DocumentKey, $DisplayName, $IsHost, $FileFingerprint, $LastCapturedAt)
            """;

        command.Parameters.AddWithValue("$DocumentKey", doc.DocumentKey);
        command.Parameters.AddWithValue("$DisplayName", doc.DisplayName);
        command.Parameters.AddWithValue("$IsHost", doc.IsHost ? 1 : 0);
        command.Parameters.AddWithValue("$FileFingerprint", doc.FileFingerprint);
        command.Parameters.AddWithValue("$LastCapturedAt", now);

        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Plain counterpart of UpsertMetadataAsync, used by ReplaceBaselineAsync after
    /// BaselineMetadata has been emptied.
    /// </summary>
    private static async Task InsertMetadataAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        string documentKey,
        string now,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            """
            INSERT INTO BaselineMetadata (DocumentKey, AcceptedAt, SchemaVersion)
            VALUES ($DocumentKey, $AcceptedAt, $SchemaVersion)
            """;

        command.Parameters.AddWithValue("$DocumentKey", documentKey);
        command.Parameters.AddWithValue("$AcceptedAt", now);
        command.Parameters.AddWithValue("$SchemaVersion", BaselineMetadata.CurrentParameterCaptureVersion);

        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Transaction-bound counterpart of the public setters: same upsert on AppState, but committed
    /// or rolled back together with the caller's other writes.
    /// </summary>
    private static async Task UpsertAppStateAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        string key,
        string value,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            """
            INSERT INTO AppState (Key, Value)
            VALUES ($Key, $Value)
            ON CONFLICT(Key) DO UPDATE SET Value = excluded.Value
            """;
        command.Parameters.AddWithValue("$Key", key);
        command.Parameters.AddWithValue("$Value", value);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs SQL with no parameters inside the caller's transaction; only fixed statements built in
    /// this class are passed to it.
    /// </summary>
    private static async Task ExecuteNonQueryAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        string sql,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns an unopened connection that the caller opens and disposes. Native SQLite setup runs
    /// before the connection object is built, so every path here, including the synchronous
    /// migration read, has it in place.
    /// </summary>
    private static SqliteConnection CreateConnection(string databasePath)
    {
        SqliteBootstrap.EnsureInitialized();
        return new SqliteConnection("Data Source=" + databasePath);
    }
}
