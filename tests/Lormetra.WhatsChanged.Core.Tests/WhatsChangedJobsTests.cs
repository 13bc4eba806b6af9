/*
 * Runs the WhatsChanged core jobs without the host, on a database file in a folder made per test
 * instance. The El and Doc helpers build element and document captures. Scan stores or diffs those
 * captures through SqliteBaselineStore, and the tests then check what DiffEngine, ChangeQuery,
 * PropertyDiffBuilder, ChangeDisplayFormatter and the localization types make of the result.
 * Because each test starts with no database, the order of its Scan calls decides which captures
 * become the baseline. Dispose releases pooled SQLite connections before removing the folder.
 */
using Lormetra.WhatsChanged.Core;
using Lormetra.WhatsChanged.Core.Localization;
using Lormetra.WhatsChanged.Core.Models;
using Lormetra.WhatsChanged.Infrastructure;
using Microsoft.Data.Sqlite;

namespace Lormetra.WhatsChanged.Core.Tests;

/// <summary>
/// The WhatsChanged jobs through Core's own store, diff engine and formatting, on a real SQLite
/// file in a temp folder: scan (baseline or diff), accept, snapshot promote, query, inspector rows,
/// report names and strings.
/// </summary>
public sealed class WhatsChangedJobsTests : IDisposable
{
    /// <summary>
    /// A fixed project id keeps HostKey the same in every test and in the helpers that compare
    /// against it.
    /// </summary>
    internal static readonly Guid ProjectGuid = new("0f8b7c2e-4a51-4d3c-9e77-1b2c3d4e5f60");
    /// <summary>
    /// Doc sets the display name and IsHost by equality with HostKey, so any other key, such as
    /// LinkKey, is treated as the linked file.
    /// </summary>
    internal static readonly string HostKey = DocumentKey.ForHost(ProjectGuid, @"C:\Models\Tower.rvt").Value;
    internal static readonly string LinkKey = DocumentKey.ForLink(501).Value;

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder and its first
    /// Scan always finds no baseline.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "lormetra-wc-" + Guid.NewGuid().ToString("N"));
    private readonly SqliteBaselineStore _store = new();
    /// <summary>
    /// The database file sits inside _dir, so Dispose removes it along with the folder.
    /// </summary>
    private string Db => Path.Combine(_dir, "ProjectState.db");

    public void Dispose()
    {
        // Pooled SQLite connections may keep the file open, so the pools are cleared first to let
        // the recursive delete succeed.
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
    }

    /// <summary>
    /// ElementId is 1000 plus the char code of the uid's last character, so "a" gives 1000 + 97 =
    /// 1097, and uids ending in the same character share an id. The label, geometry fingerprint and
    /// parameters all derive from the uid, so repeating a call with the same arguments describes an
    /// unchanged element.
    /// </summary>
    internal static ElementCapture El(string uid, double x = 0, string type = "Generic 200", IReadOnlyDictionary<string, string>? p = null) => new()
    {
        UniqueId = uid,
        ElementId = 1000 + uid[^1],
        Category = "Walls",
        FamilyName = "Basic Wall",
        TypeName = type,
        Level = "Level 1",
        DisplayLabel = "Wall " + uid,
        LocationX = x,
        GeometryFingerprint = "g-" + uid,
        Parameters = p ?? ParameterSnapshot.Empty
    };

    /// <summary>
    /// Only HostKey yields "Tower" with IsHost true; every other key becomes "Structure.rvt", which
    /// the link tests assert on.
    /// </summary>
    internal static DocumentCapture Doc(string key, string fingerprint, params ElementCapture[] elements) => new()
    {
        DocumentKey = key,
        DisplayName = key == HostKey ? "Tower" : "Structure.rvt",
        IsHost = key == HostKey,
        FileFingerprint = fingerprint,
        Elements = elements
    };

    /// <summary>What the add-in's command does: no baseline yet → store it; otherwise diff against it.</summary>
    private async Task<PendingDiff> Scan(params DocumentCapture[] captures)
    {
        // Initialization runs on every scan before any read or write, including when the database
        // already exists.
        await _store.InitializeAsync(Db);
        if (!await _store.HasBaselineAsync(Db))
        {
            // On the first run the captures themselves become the baseline, and the diff is
            // computed against an empty baseline, which yields no changes.
            await _store.ReplaceBaselineAsync(Db, captures);
            return new DiffEngine(new FingerprintService()).Compare(captures, [], new Dictionary<string, string>(), isFirstRun: true);
        }

        // Later runs pass the stored elements, the stored file fingerprints per document and the
        // stored document names, so elements of a document absent from the captures can still be
        // labeled.
        return new DiffEngine(new FingerprintService()).Compare(
            captures,
            await _store.LoadBaselineAsync(Db),
            await _store.LoadDocumentFingerprintsAsync(Db),
            isFirstRun: false,
            baselineDocumentNames: await _store.LoadDocumentNamesAsync(Db));
    }

    [Fact]
    public async Task FirstScan_EstablishesBaseline()
    {
        var diff = await Scan(Doc(HostKey, "h1", El("a"), El("b")));

        Assert.True(diff.IsFirstRun);
        Assert.Empty(diff.Changes);
        // With zero counts, a first-run diff resolves to BaselineReady rather than NoChanges.
        Assert.Equal(EmptyStateKind.BaselineReady, EmptyStateResolver.Resolve(diff, 0, 0));
        Assert.Equal(2, (await _store.LoadBaselineAsync(Db)).Count);
        Assert.Equal(HostKey, await _store.GetHostDocumentKeyAsync(Db));
        // The store records the current parameter capture version together with the baseline.
        Assert.Equal(BaselineMetadata.CurrentParameterCaptureVersion, await _store.GetParameterCaptureVersionAsync(Db));
    }

    [Fact]
    public async Task SecondScan_ReportsAddedDeletedMovedAndParameterChange_AndIgnoresMoveUnderTolerance()
    {
        // Baseline: a carries a Comments value; b and c have no parameters.
        await Scan(Doc(HostKey, "h1", El("a", p: new Dictionary<string, string> { ["Comments"] = "old" }), El("b"), El("c")));

        // a moved 0.1 ft = 30.48 mm and its comment changed; b deleted; c moved 0.002 ft = 0.6 mm; d added.
        var diff = await Scan(Doc(HostKey, "h2",
            El("a", x: 0.1, p: new Dictionary<string, string> { ["Comments"] = "new" }), El("c", x: 0.002), El("d")));

        Assert.False(diff.IsFirstRun);
        // Three changes, not four: a is modified, b deleted and d added, while c's move stays
        // under the tolerance and is dropped.
        Assert.Equal(3, diff.TotalCount);
        var moved = Assert.Single(diff.Changes, c => c.UniqueId == "a");
        Assert.Equal(PrimaryChangeType.Modified, moved.PrimaryType);
        // Tags come location first, then parameters, in the same order as the parts of
        // ChangeDetails.
        Assert.Equal([ChangeTag.Location, ChangeTag.Parameters], moved.Tags);
        // The move is rounded to whole millimetres, and the parameter change reads as name: old →
        // new, with the parts joined by a semicolon.
        Assert.Equal("Moved: 30 mm; Comments: old → new", moved.ChangeDetails);
        Assert.Equal(PrimaryChangeType.Added, Assert.Single(diff.Changes, c => c.UniqueId == "d").PrimaryType);
        var deleted = Assert.Single(diff.Changes, c => c.UniqueId == "b");
        Assert.Equal(PrimaryChangeType.Deleted, deleted.PrimaryType);
        // A deleted element's details describe its last stored state, and its zero coordinates are
        // shown with one decimal in millimetres.
        Assert.Equal("Last known: Level Level 1, Type Generic 200, X 0.0 mm, Y 0.0 mm, Z 0.0 mm", deleted.ChangeDetails);
        Assert.DoesNotContain(diff.Changes, c => c.UniqueId == "c");
        // With changes present, the resolver returns None.
        Assert.Equal(EmptyStateKind.None, EmptyStateResolver.Resolve(diff, 3, 3));
    }

    [Fact]
    public async Task Accept_ReplacesBaseline_SoTheSameModelShowsNoChanges()
    {
        await Scan(Doc(HostKey, "h1", El("a"), El("b")));
        // Against a baseline of a and b, this capture moves a, drops b and adds c, giving three
        // changes.
        var current = Doc(HostKey, "h2", El("a", x: 1), El("c"));
        Assert.Equal(3, (await Scan(current)).TotalCount);

        // Accepting means replacing the baseline with the current captures, so the next scan
        // compares those captures with themselves.
        await _store.ReplaceBaselineAsync(Db, [current]);

        var after = await Scan(current);
        Assert.Empty(after.Changes);
        // A later run with no changes resolves to NoChanges, unlike the BaselineReady of a first
        // run.
        Assert.Equal(EmptyStateKind.NoChanges, EmptyStateResolver.Resolve(after, 0, 0));
        // The replaced baseline holds exactly the accepted elements; b, which only the old
        // baseline held, is gone.
        Assert.Equal(["a", "c"], (await _store.LoadBaselineAsync(Db)).Select(b => b.UniqueId).Order());
    }

    [Fact]
    public async Task ScanSnapshot_SavedWithoutTouchingBaseline_PromotedOnlyWithItsCurrentId()
    {
        await Scan(Doc(HostKey, "h1", El("a")));
        // Snapshots are stored apart from the baseline, which after two saves still holds only a.
        var first = await _store.SaveScanSnapshotAsync(Db, [Doc(HostKey, "h2", El("a"), El("b"))]);
        var id = await _store.SaveScanSnapshotAsync(Db, [Doc(HostKey, "h3", El("a"), El("b"), El("c"))]);
        Assert.Single(await _store.LoadBaselineAsync(Db));

        // Saving a second snapshot supersedes the first, so the first id no longer promotes and
        // the call returns null.
        Assert.Null(await _store.PromoteScanSnapshotAsync(Db, first!));
        // Promoting the latest id returns the number of elements written to the baseline and
        // carries the snapshot's file fingerprint with it.
        Assert.Equal(3, await _store.PromoteScanSnapshotAsync(Db, id!));
        Assert.Equal(3, (await _store.LoadBaselineAsync(Db)).Count);
        Assert.Equal("h3", (await _store.LoadDocumentFingerprintsAsync(Db))[HostKey]);
        // A promoted snapshot is consumed, so the same id cannot promote a second time.
        Assert.Null(await _store.PromoteScanSnapshotAsync(Db, id!));
    }

    [Fact]
    public async Task MissingLink_ReportsItsElementsAsUnavailable_AndAReplacedLinkIsAggregated()
    {
        // The baseline holds the host and a link with two elements.
        await Scan(Doc(HostKey, "h1", El("a")), Doc(LinkKey, "l1", El("s1"), El("s2")));

        // The link is missing from the captures, so both of its stored elements are reported under
        // the stored document name.
        var missing = await Scan(Doc(HostKey, "h1", El("a")));
        Assert.Equal(2, missing.TotalCount);
        Assert.All(missing.Changes, c =>
        {
            Assert.Equal("Structure.rvt", c.DocumentName);
            Assert.Equal("Document or link unavailable", c.Description);
            Assert.StartsWith(DeletedChangeDetailsBuilder.DocumentUnavailablePrefix, c.ChangeDetails);
        });
        // The formatter swaps the stored description for the chosen language's own
        // document-unavailable text.
        Assert.Equal(new RussianPluginStrings().DescriptionDocumentUnavailable,
            ChangeDisplayFormatter.FormatDescription(missing.Changes[0], new RussianPluginStrings()));

        // The link returns with the same elements but a new fingerprint (l2 instead of l1). The
        // engine reports this as one aggregated LinkReplaced change, and the link becomes the
        // primary document name.
        var replaced = await Scan(Doc(HostKey, "h1", El("a")), Doc(LinkKey, "l2", El("s1"), El("s2")));
        var link = Assert.Single(replaced.Changes);
        Assert.True(link.IsAggregated);
        Assert.Equal(ChangeDisplayKind.LinkReplaced, ChangeHighlightPalette.GetKind(link));
        Assert.Equal("Structure.rvt", replaced.PrimaryDocumentName);
    }

    [Fact]
    public void ChangeQuery_FiltersPagesAndResolvesIds()
    {
        // Built directly, with no store. On the host, a has moved to x 1, n1 and n2 are new and
        // gone is deleted. The link's fingerprint changes from l1 to l2, keeping s1 and adding s9.
        var diff = new DiffEngine(new FingerprintService()).Compare(
            [Doc(HostKey, "h1", El("a", x: 1), El("n1"), El("n2")), Doc(LinkKey, "l2", El("s1"), El("s9"))],
            [El("a").ToBaseline(HostKey), El("gone").ToBaseline(HostKey), El("s1").ToBaseline(LinkKey)],
            new Dictionary<string, string> { [LinkKey] = "l1" },
            isFirstRun: false);

        // Type names match regardless of case, as the later "Added" call shows; a page of two
        // leaves the third added row, s9, for the next page.
        var added = ChangeQuery.Run(diff, new ChangeFilter("added"), offset: 0, limit: 2);
        Assert.Equal(["n1", "n2"], added.Rows.Select(r => r.Record.UniqueId));
        Assert.Equal(5, added.MatchedTotal);
        Assert.Equal(3, added.FilteredTotal);
        Assert.Equal(2, added.NextOffset);
        Assert.Equal(new ChangeCounts(6, 3, 1, 1), added.Counts);
        // Starting at offset 2, the page holds the one remaining row, and because it is the last
        // page, NextOffset is null.
        var last = ChangeQuery.Run(diff, new ChangeFilter("Added"), added.NextOffset!.Value, 2);
        Assert.Equal("s9", Assert.Single(last.Rows).Record.UniqueId);
        Assert.Null(last.NextOffset);

        // Only s9, the element new in the replaced link, matches the link-replaced type name.
        Assert.Equal(["s9"], ChangeQuery.Run(diff, new ChangeFilter(ChangeQuery.LinkReplacedTypeName), 0, 10).Rows.Select(r => r.Record.UniqueId));
        // The text filter ignores case, so "wall GONE" finds the label "Wall gone".
        Assert.Equal(["gone"], ChangeQuery.Run(diff, new ChangeFilter(Text: "wall GONE"), 0, 10).Rows.Select(r => r.Record.UniqueId));
        // Four host rows: a, n1, n2 and gone.
        Assert.Equal(4, ChangeQuery.Run(diff, new ChangeFilter(DocumentKey: HostKey), 0, 10).FilteredTotal);

        // Ids take the form documentKey|uniqueId. The repeated id yields one record, and the
        // unknown id is returned through the out list.
        var found = ChangeQuery.Find(diff, [HostKey + "|a", "nope", HostKey + "|a"], out var unknown);
        Assert.Equal(PrimaryChangeType.Modified, Assert.Single(found).Record.PrimaryType);
        Assert.Equal(["nope"], unknown);
    }

    [Fact]
    public void PropertyDiff_SplitsDetailsIntoTaggedRows_InTheChosenLanguage()
    {
        // a's type changes from Generic 200 to Generic 300 and its Width from 200 to 300, giving
        // one modified record.
        var diff = new DiffEngine(new FingerprintService()).Compare(
            [Doc(HostKey, "h1", El("a", type: "Generic 300", p: new Dictionary<string, string> { ["Width"] = "300" }))],
            [El("a", p: new Dictionary<string, string> { ["Width"] = "200" }).ToBaseline(HostKey)],
            new Dictionary<string, string>(),
            isFirstRun: false);
        var record = Assert.Single(diff.Changes);

        var rows = PropertyDiffBuilder.Build(record, new EnglishPluginStrings());
        // The type row comes before the parameter rows, and the Width values gain a mm unit and
        // the Dimensions tag.
        Assert.Equal(["Type", "Width"], rows.Select(r => r.PropertyName));
        Assert.Equal(("Generic 200", "Generic 300", ChangeTag.Type), (rows[0].OldValue, rows[0].NewValue, rows[0].Tag));
        Assert.Equal(("200 mm", "300 mm", ChangeTag.Dimensions), (rows[1].OldValue, rows[1].NewValue, rows[1].Tag));

        // Switching the strings renames the property labels, starting with the type row.
        Assert.Equal("Тип", PropertyDiffBuilder.Build(record, new RussianPluginStrings())[0].PropertyName);
    }

    [Fact]
    public void ReportFileName_StampsModelAndAvoidsCollisions()
    {
        var now = new DateTime(2024, 3, 5, 14, 7, 0);
        // The plain file name is already taken, so Build appends " (2)" to find a free one.
        var taken = new HashSet<string> { Path.Combine(@"C:\Reports", "WhatsChanged - Tower_A - 2024-03-05 1407.pdf") };

        // The model name loses its .rvt extension, its slash becomes an underscore, and the format
        // PDF becomes a lowercase extension.
        Assert.Equal(Path.Combine(@"C:\Reports", "WhatsChanged - Tower_A - 2024-03-05 1407 (2).pdf"),
            ReportFileName.Build(@"C:\Reports", "Tower/A.rvt", "PDF", now, taken.Contains));
        // A blank model name leaves the model part out of the file name entirely.
        Assert.Equal(Path.Combine(@"C:\Reports", "WhatsChanged - 2024-03-05 1407.xlsx"),
            ReportFileName.Build(@"C:\Reports", "  ", "xlsx", now, _ => false));
        // Only rooted paths on a local drive pass; a UNC share and a drive-relative path are
        // refused.
        Assert.True(ReportFileName.IsAllowedFolder(@"D:\Out"));
        Assert.False(ReportFileName.IsAllowedFolder(@"\\server\share"));
        Assert.False(ReportFileName.IsAllowedFolder("C:relative"));
        // csv is not a known report format.
        Assert.False(ReportFileName.IsKnownFormat("csv"));
    }

    [Fact]
    public void Strings_FollowTheSavedLanguage_AndLocalizeStoredEnglishDetails()
    {
        // The settings file is created in the per-test folder, so the service starts from the
        // English strings.
        var settings = new UserSettingsStore(Path.Combine(_dir, "UserSettings.json"));
        var service = new LocalizationService(settings);
        Assert.IsType<EnglishPluginStrings>(service.Current);
        var raised = 0;
        service.LanguageChanged += () => raised++;

        // The repeated call with the same language does not raise LanguageChanged again, so the
        // count stays at one.
        service.SetLanguage(PluginLanguage.Russian, persist: true);
        service.SetLanguage(PluginLanguage.Russian, persist: true);

        Assert.Equal(1, raised);
        Assert.IsType<RussianPluginStrings>(service.Current);
        // A new service on the same settings file reads back the language that was persisted.
        Assert.Equal(PluginLanguage.Russian, new LocalizationService(settings).Language);
        // After the language is saved, HideDerivativeProperties still reads as true.
        Assert.True(settings.Load().HideDerivativeProperties);

        // Details are stored in English. Known fragments are translated, while a parameter line
        // such as Width keeps its stored text.
        const string stored = "Type: A → B; Moved: 12 mm; Geometry changed; Width: — → 300";
        var ru = ChangeDisplayFormatter.FormatChangeDetails(stored, service.Current);
        Assert.Equal("Тип: A → B; Перемещено: 12 мм; Геометрия изменена; Width: — → 300", ru);
        // With the English strings, the stored text comes back unchanged.
        Assert.Equal(stored, ChangeDisplayFormatter.FormatChangeDetails(stored, new EnglishPluginStrings()));
        // The Russian lines rank like the English ones, and a type change drops the bare geometry line.
        var (primary, secondary) = ChangeDisplayFormatter.SplitDetails(ru);
        Assert.Equal(["Тип: A → B"], primary);
        Assert.Equal(["Перемещено: 12 мм", "Width: — → 300"], secondary);
        // An aggregated LinkReplaced record is named by its aggregated type in the current
        // language.
        Assert.Equal("Связь заменена", ChangeDisplayFormatter.FormatChangeType(new ChangeRecord
        {
            DocumentKey = LinkKey, DocumentName = "L", AggregatedType = AggregatedChangeType.LinkReplaced
        }, service.Current));
    }
}
