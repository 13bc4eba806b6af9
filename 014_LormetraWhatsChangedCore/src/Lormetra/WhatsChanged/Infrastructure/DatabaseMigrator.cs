/*
 * SQL text for the plugin's SQLite store, kept as constants: one script builds the version-3
 * layout from scratch, and ALTER scripts bring older ElementBaseline tables up to it. The store
 * keeps two parallel sets. Documents with ElementBaseline hold the baseline, and SnapshotDocuments
 * with SnapshotElements hold the last full scan, with identical columns so rows copy across
 * unchanged. BaselineMetadata records per-document acceptance time and schema version, and
 * AppState holds key-value pairs.
 */
namespace Lormetra.WhatsChanged.Infrastructure
{
    public static class DatabaseMigrator
    {
        /// <summary>
        /// Version that the CreateSchemaSql layout corresponds to; both migration scripts add
        /// columns that CreateSchemaSql already declares, so a database created fresh at this
        /// version needs neither.
        /// </summary>
        public const int SchemaVersion = 3;

        /// <summary>
        /// Every CREATE uses IF NOT EXISTS, so running the script against an existing file leaves
        /// tables and data alone but also adds no missing columns; the migrations fill that gap.
        /// Once set, WAL journal mode is stored in the database file itself. Both element tables
        /// key on (DocumentKey, UniqueId), so an element appears once per document, and a second
        /// plain INSERT for the same pair fails.
        /// </summary>
        public const string CreateSchemaSql =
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

        /// <summary>
        /// Adds ParametersJson to ElementBaseline; SQLite needs a non-null default to add a NOT
        /// NULL column, and existing rows take '{}'. Adding a column that already exists fails with
        /// a duplicate-column error, so this script fits only a database below version 2.
        /// </summary>
        public const string MigrateToV2Sql =
        """

        ALTER TABLE ElementBaseline ADD COLUMN ParametersJson TEXT NOT NULL DEFAULT '{}';

        """;

        /// <summary>
        /// Adds the bounding box, raw parameter and element id columns for version 3; old rows get
        /// zero, so a box read as all zeros cannot be told from a real one at the origin.
        /// </summary>
        public const string MigrateToV3Sql =
        """

        ALTER TABLE ElementBaseline ADD COLUMN BBoxMinX REAL NOT NULL DEFAULT 0;
        ALTER TABLE ElementBaseline ADD COLUMN BBoxMinY REAL NOT NULL DEFAULT 0;
        ALTER TABLE ElementBaseline ADD COLUMN BBoxMinZ REAL NOT NULL DEFAULT 0;
        ALTER TABLE ElementBaseline ADD COLUMN BBoxMaxX REAL NOT NULL DEFAULT 0;
        ALTER TABLE ElementBaseline ADD COLUMN BBoxMaxY REAL NOT NULL DEFAULT 0;
        ALTER TABLE ElementBaseline ADD COLUMN BBoxMaxZ REAL NOT NULL DEFAULT 0;
        ALTER TABLE ElementBaseline ADD COLUMN RawParametersJson TEXT NOT NULL DEFAULT '{}';
        ALTER TABLE ElementBaseline ADD COLUMN ElementId INTEGER NOT NULL DEFAULT 0;
        """;
    }
}
