/*
 * Checks the rules that change detection rests on. These are parameter value comparison and
 * snapshot serialization, the diff engine's tags and texts, and the SQLite baseline store's
 * replace, merge, patch and schema upgrade. They also cover the view override ledger, empty
 * states, host fingerprints, the pending diff session and loading user settings. HostKey, LinkKey
 * and ProjectGuid come from the static import of WhatsChangedJobsTests. Each test gets a temp
 * folder path, which Dispose deletes if it exists after clearing SQLite's connection pools.
 */
using Lormetra.WhatsChanged.Core;
using Lormetra.WhatsChanged.Core.Models;
using Lormetra.WhatsChanged.Infrastructure;
using Microsoft.Data.Sqlite;
using static Lormetra.WhatsChanged.Core.Tests.WhatsChangedJobsTests;

namespace Lormetra.WhatsChanged.Core.Tests;

/// <summary>The rules and error paths the jobs rest on.</summary>
public sealed class WhatsChangedRulesTests : IDisposable
{
    /// <summary>
    /// Only a path; nothing creates the folder here, which lets the first store test check that a
    /// query on a missing file creates nothing.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "lormetra-wcr-" + Guid.NewGuid().ToString("N"));
    private readonly SqliteBaselineStore _store = new();
    private string Db => Path.Combine(_dir, "ProjectState.db");

    public void Dispose()
    {
        // Pooled connections can keep the database file open and make the delete fail, so the
        // pools are cleared first.
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Diffs one current capture under HostKey against one stored baseline, with an empty document
    /// fingerprint map, so each test sees the tags and texts for a single element.
    /// </summary>
    private static PendingDiff Compare(ElementCapture current, ElementBaseline old) =>
        new DiffEngine(new FingerprintService()).Compare([Doc(HostKey, "h", current)], [old], new Dictionary<string, string>(), false);

    [Fact]
    public void ParameterChanges_CompareCanonicalValues_AndEqualRawValuesMeanOnlyTheFormatMoved()
    {
        var oldP = new Dictionary<string, string> { ["Width"] = "12.5 mm", ["Mark"] = "A", ["Height"] = "1000 mm", ["Gone"] = "x" };
        var newP = new Dictionary<string, string> { ["Width"] = "12.50", ["Mark"] = "B", ["Height"] = "1 m", ["New"] = "y" };
        var raw = new Dictionary<string, string> { ["Height"] = "3.28084" };

        // Width differs only in text (12.5 mm against 12.50) and counts as equal. Height differs
        // in text, but both sides carry the raw value 3.28084, so it is unchanged too. The
        // expected order follows the old dictionary (Mark, Gone), then keys found only in the new
        // one (New).
        Assert.Equal(["Mark", "Gone", "New"], ParameterChangeDetector.ChangedKeys(oldP, raw, newP, raw));
        // With no raw value on the new side, the Height texts themselves are compared, and they
        // differ.
        Assert.Contains("Height", ParameterChangeDetector.ChangedKeys(oldP, raw, newP, ParameterSnapshot.Empty));

        // Unreadable JSON and null both give back the shared Empty instance itself.
        Assert.Same(ParameterSnapshot.Empty, ParameterSnapshot.Deserialize("{not json"));
        Assert.Same(ParameterSnapshot.Empty, ParameterSnapshot.Deserialize(null));
        Assert.Equal("{}", ParameterSnapshot.Serialize(ParameterSnapshot.Empty));
        Assert.Equal(newP, ParameterSnapshot.Deserialize(ParameterSnapshot.Serialize(newP)));
    }

    [Fact]
    public void DiffTags_FollowTolerance_Rotation_Geometry_AndFingerprintFallback()
    {
        var baseline = El("a").ToBaseline(HostKey);

        // 1.001 / 304.8 is 1.001 mm in feet, and with the engine's default tolerance it is tagged
        // as Location only. 0.01 ft is about 3.05 mm, which is inside a 5 mm tolerance, so no
        // change is reported.
        Assert.Equal([ChangeTag.Location], Compare(El("a", x: 1.001 / 304.8), baseline).Changes.Single().Tags);
        Assert.Empty(new DiffEngine(new FingerprintService()).Compare([Doc(HostKey, "h", El("a", x: 0.01))], [baseline],
            new Dictionary<string, string>(), false, movementToleranceMm: 5).Changes);

        // A rotation of 2π + 0.01 is reported as a location change, while exactly 2π gives no
        // change, so a full turn counts as no rotation.
        var rotated = new ElementCapture { UniqueId = "a", Category = "Walls", FamilyName = "Basic Wall", TypeName = "Generic 200", Level = "Level 1", GeometryFingerprint = "g-a", Rotation = 2 * Math.PI + 0.01 };
        Assert.Equal("Location changed", Compare(rotated, baseline).Changes.Single().ChangeDetails);
        var fullTurn = new ElementCapture { UniqueId = "a", Category = "Walls", FamilyName = "Basic Wall", TypeName = "Generic 200", Level = "Level 1", GeometryFingerprint = "g-a", Rotation = 2 * Math.PI };
        Assert.Empty(Compare(fullTurn, baseline).Changes);

        var reshaped = El("a", type: "Generic 300");
        reshaped.GeometryFingerprint = "other";
        // Type and geometry changing together give both tags, while the details and the
        // description name only the type change.
        var typeAndGeometry = Compare(reshaped, baseline).Changes.Single();
        Assert.Equal([ChangeTag.Type, ChangeTag.Geometry], typeAndGeometry.Tags);
        Assert.Equal("Type: Generic 200 → Generic 300", typeAndGeometry.ChangeDetails);
        Assert.Equal("Type changed", typeAndGeometry.Description);

        var refingerprinted = El("a");
        refingerprinted.ParameterFingerprint = "p2";
        // Only the parameter fingerprint differs, and that alone is enough for a Parameters tag.
        Assert.Equal([ChangeTag.Parameters], Compare(refingerprinted, baseline).Changes.Single().Tags);
    }

    [Fact]
    public async Task Store_RollsBackAFailedReplace_AndMergesOrPatchesOneDocument()
    {
        // Asking about a missing database must not create the file.
        Assert.False(await _store.HasBaselineAsync(Db));
        Assert.False(File.Exists(Db));

        await _store.ReplaceBaselineAsync(Db, [Doc(HostKey, "h1", El("a")), Doc(LinkKey, "l1", El("s1"))]);
        // The second replace passes two documents with the same key and ends in a SqliteException.
        // The store still holds a and s1 afterwards, so the failed replace left nothing behind.
        await Assert.ThrowsAsync<SqliteException>(() =>
            _store.ReplaceBaselineAsync(Db, [Doc(HostKey, "h2", El("x")), Doc(HostKey, "h2", El("y"))]));
        Assert.Equal(["a", "s1"], (await _store.LoadBaselineAsync(Db)).Select(b => b.UniqueId).Order());

        // A merge swaps in every element of the given document only: s1 leaves the link, while the
        // host's a stays.
        await _store.MergeDocumentBaselineAsync(Db, [Doc(LinkKey, "l2", El("s2"), El("s3"))]);
        Assert.Equal(["s2", "s3"], (await _store.LoadBaselineAsync(Db, [LinkKey])).Select(b => b.UniqueId).Order());
        Assert.Equal("a", Assert.Single(await _store.LoadBaselineAsync(Db, [HostKey])).UniqueId);

        // The patch upserts s3 (now at x 2) and s4, deletes s2, and stores l3 as the link
        // document's fingerprint.
        await _store.ApplyElementChangesAsync(Db, Doc(LinkKey, "l3"), [El("s3", x: 2), El("s4")], ["s2"]);
        var link = await _store.LoadBaselineAsync(Db, [LinkKey]);
        Assert.Equal(["s3", "s4"], link.Select(b => b.UniqueId).Order());
        Assert.Equal(2, link.Single(b => b.UniqueId == "s3").LocationX);
        Assert.Equal("l3", (await _store.LoadDocumentFingerprintsAsync(Db))[LinkKey]);
        // Only the host key is reported, although the link's rows sit in the same store.
        Assert.Equal([HostKey], await _store.GetHostDocumentKeysInBaselineAsync(Db));
    }

    [Fact]
    public async Task Store_AddsMissingColumnsToAnOlderFile()
    {
        Directory.CreateDirectory(_dir);
        // Writes a table in an older layout by hand, with one row, to check that InitializeAsync
        // upgrades the file in place.
        await using (var connection = new SqliteConnection("Data Source=" + Db))
        {
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandText =
                """
                CREATE TABLE ElementBaseline (DocumentKey TEXT NOT NULL, UniqueId TEXT NOT NULL, Category TEXT NOT NULL,
                    FamilyName TEXT NOT NULL, TypeName TEXT NOT NULL, Level TEXT NOT NULL, Phase TEXT NOT NULL,
                    GeometryFingerprint TEXT NOT NULL, ParameterFingerprint TEXT NOT NULL, LocationX REAL NOT NULL,
                    LocationY REAL NOT NULL, LocationZ REAL NOT NULL, Rotation REAL NOT NULL, DisplayLabel TEXT NOT NULL,
                    PRIMARY KEY (DocumentKey, UniqueId));
                INSERT INTO ElementBaseline VALUES ('host:path:1', 'old', 'Walls', 'F', 'T', 'L1', '', 'g', 'p', 1, 2, 3, 0, 'Wall');
                """;
            await command.ExecuteNonQueryAsync();
        }

        await _store.InitializeAsync(Db);

        var old = Assert.Single(await _store.LoadBaselineAsync(Db));
        // Columns added to the old row read as zero (ElementId, BBoxMaxZ), its parameters read as
        // empty, and the file reports parameter capture version 1.
        Assert.Equal(("old", 0L, 0d), (old.UniqueId, old.ElementId, old.BBoxMaxZ));
        Assert.Empty(old.Parameters);
        Assert.Equal(1, await _store.GetParameterCaptureVersionAsync(Db));
        Assert.Equal(["host:path:1"], await _store.GetHostDocumentKeysInBaselineAsync(Db));
    }

    [Fact]
    public void OverrideLedger_ResolvesLayersByPrecedence_AndRestoresTheOriginalLast()
    {
        var ledger = new ViewOverrideLedger<string>();
        var captured = 0;

        // The factory supplies the original only when the first layer is added. The counter counts
        // its calls, so orig1 at the end shows it ran exactly once.
        Assert.Equal(OverrideState.Change, ledger.Add("v1", 7, OverrideLayer.Change, ChangeDisplayKind.Added, () => $"orig{++captured}").State);
        Assert.Equal(OverrideState.FocusDim, ledger.Add("v1", 7, OverrideLayer.FocusDim, ChangeDisplayKind.Unknown, () => "never").State);
        var snapshot = ledger.Snapshot();
        // Adding a layer above existing ones carries no original value. FocusTarget wins over
        // FocusDim, which wins over Change.
        Assert.Equal(new OverrideResolution<string>(OverrideState.FocusTarget, ChangeDisplayKind.Type, null),
            ledger.Add("v1", 7, OverrideLayer.FocusTarget, ChangeDisplayKind.Type, () => "never"));
        Assert.Equal([("v1", 7L)], ledger.Elements(OverrideLayer.FocusTarget));

        // Restoring the snapshot taken before FocusTarget was added drops that layer, so removing
        // it afterwards returns null.
        ledger.Restore(snapshot);
        Assert.Empty(ledger.Elements(OverrideLayer.FocusTarget));
        Assert.Null(ledger.Remove("v1", 7, OverrideLayer.FocusTarget));
        // Removing a layer falls back to the next one below it. Removing the last layer returns
        // Original with the captured value and empties the ledger.
        Assert.Equal(OverrideState.Change, ledger.Remove("v1", 7, OverrideLayer.FocusDim)!.Value.State);
        Assert.Equal(new OverrideResolution<string>(OverrideState.Original, ChangeDisplayKind.Unknown, "orig1"),
            ledger.Remove("v1", 7, OverrideLayer.Change));
        Assert.Equal(0, ledger.Count);
    }

    [Fact]
    public void EmptyStates_WorksharingKinds_AndHostFingerprints()
    {
        // With no scan result and zero counts the state is NotScanned; the reviewed-clean and
        // scanning flags each override that.
        Assert.Equal(EmptyStateKind.NotScanned, EmptyStateResolver.Resolve(null, 0, 0));
        Assert.Equal(EmptyStateKind.ReviewedClean, EmptyStateResolver.Resolve(null, 0, 0, isReviewedClean: true));
        Assert.Equal(EmptyStateKind.Scanning, EmptyStateResolver.Resolve(null, 0, 0, isScanning: true));

        Assert.True(new WorksharingModelInfo { Kind = WorksharingModelKind.WorksharedLocal }.IsWorkshared);
        Assert.False(WorksharingModelInfo.Standalone().IsWorkshared);

        var t1 = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // For Cloud models the fingerprint ignores the last two arguments (10 against 20, and a
        // day apart). For WorksharedLocal, changing only 10 to 20 changes the fingerprint.
        Assert.Equal(
            HostFingerprintCalculator.Compute(WorksharingModelKind.Cloud, "", "cloud://p/m", ProjectGuid, 10, t1),
            HostFingerprintCalculator.Compute(WorksharingModelKind.Cloud, "", "cloud://p/m", ProjectGuid, 20, t1.AddDays(1)));
        Assert.NotEqual(
            HostFingerprintCalculator.Compute(WorksharingModelKind.WorksharedLocal, @"C:\m.rvt", @"\\srv\m.rvt", ProjectGuid, 10, t1),
            HostFingerprintCalculator.Compute(WorksharingModelKind.WorksharedLocal, @"C:\m.rvt", @"\\srv\m.rvt", ProjectGuid, 20, t1));
    }

    [Fact]
    public void PendingSession_IgnoresADiffUntilAFileChanges()
    {
        var session = new PendingDiffSession();
        var diff = new PendingDiff { DiffHash = "d1", CreatedAt = DateTime.UtcNow, Changes = [new ChangeRecord { DocumentKey = LinkKey, DocumentName = "L" }] };
        var files = new Dictionary<string, string> { [LinkKey] = "l1" };

        session.SetDiff(diff, files);
        Assert.True(session.HasPendingChanges);
        // Ignoring records the current file fingerprints. The same diff with the same files is
        // then not notified, but a new fingerprint for the link (l1 to l2) is.
        session.IgnoreCurrent(files);
        Assert.False(session.ShouldNotify(diff, files));
        Assert.True(session.ShouldNotify(diff, new Dictionary<string, string> { [LinkKey] = "l2" }));

        // Clear drops both the diff and the fingerprints it was set with.
        session.Clear();
        Assert.Null(session.Current);
        Assert.Null(session.LastDocumentFingerprints);
    }

    [Fact]
    public void UserSettings_UnreadableFileGivesDefaults()
    {
        Directory.CreateDirectory(_dir);
        var path = Path.Combine(_dir, "UserSettings.json");
        File.WriteAllText(path, "{ broken");

        // Unreadable JSON gives the defaults instead of throwing: a movement tolerance of 1 mm and
        // update checks turned on.
        var settings = new UserSettingsStore(path).Load();

        Assert.Equal(1.0, settings.MovementToleranceMm);
        Assert.True(settings.UpdateChecksEnabled);
    }
}
