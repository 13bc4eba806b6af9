/*
 * Drives UpdateChecker through its constructor seams: ManifestHandler serves a settable body and
 * status and counts requests, the clock reads _now, and the environment lookup returns _env.
 * Checker() builds a new checker on every call, and state persists only through UpdateStateStore
 * in _dir, so anything carried between checks comes from disk. Manifest and Release build the
 * manifest JSON, with optional extra fields spliced into a release. Most tests pass force so the
 * due-time rules do not interfere; one test covers those rules on their own.
 */
using System.Net;
using System.Net.Http;
using System.Text;

namespace Lormetra.Updater.Tests;

/// <summary>
/// Runs UpdateChecker through its internal seam: the manifest is served by a handler, the clock and
/// the environment are the test's, the state lives in a temp folder.
/// </summary>
public sealed class UpdateCheckerTests : IDisposable
{
    private const string Plugin = "Lormetra.WhyHidden";
    /// <summary>
    /// A fixed UTC instant that the clock starts at and that LastCheckUtc is compared with.
    /// </summary>
    private static readonly DateTime T0 = new(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// The folder is not created here, so Dispose checks that it exists, since some tests never
    /// write state.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "lormetra-updater-" + Guid.NewGuid().ToString("N"));
    private readonly ManifestHandler _server = new();
    /// <summary>
    /// The clock delegate reads this on every call, so tests move time by assigning it.
    /// </summary>
    private DateTime _now = T0;
    /// <summary>
    /// Null means the variable is unset; the lookup ignores the variable's name.
    /// </summary>
    private string? _env;

    public void Dispose()
    {
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
    }

    /// <summary>
    /// A new store on each access, reading the same folder.
    /// </summary>
    private UpdateStateStore Store => new(_dir);

    private UpdateChecker Checker() => new(Store, _server, () => _now, _ => _env);

    /// <summary>
    /// The options accept this loopback http address, unlike the remote http address in the
    /// invalid-options test; Force defaults to false so due-time rules apply.
    /// </summary>
    private Task<UpdateCheckResult> Check(bool force = false, string installed = "1.0.0") =>
        Checker().CheckAsync(new UpdateCheckOptions
        {
            PluginName = Plugin,
            InstalledVersion = installed,
            ManifestUrl = "http://127.0.0.1:5080/Lormetra.WhyHidden/releases.json",
            RevitVersion = "2025",
            Force = force
        });

    /// <summary>
    /// revitVersions mixes a number and a string, so every release exercises both forms. extra is
    /// spliced inside the object and must start with a comma.
    /// </summary>
    private static string Release(string version, string extra = "") =>
        $"{{\"version\":\"{version}\",\"revitVersions\":[2024,\"2025\"]{extra}}}";

    private static string Manifest(string latest, params string[] history) =>
        $"{{\"schemaVersion\":1,\"plugin\":\"{Plugin}\",\"latest\":{latest},\"history\":[{string.Join(",", history)}]}}";

    [Fact]
    public async Task Forced_check_finds_newer_release_and_builds_its_notice()
    {
        // The version "v1.2" must normalize to 1.2.0. The digest is upper case, and the changelog
        // holds markup, a blank line and a tab.
        _server.Body = Manifest(
            Release("v1.2", ",\"releaseDate\":\"2026-02-20\",\"fileName\":\"Lormetra.WhyHidden-v1.2.0.msi\"," +
                "\"downloadUrl\":\"https://downloads.jaldara.com/whyhidden/1.2.0.msi\",\"sha256\":\"" + new string('A', 64) + "\"," +
                "\"changelog\":[\"Faster <b>diagnosis</b>\",\"  \",\"Fix\\tcrash\"]"),
            Release("1.1.0"));

        UpdateCheckResult result = await Check(force: true);

        Assert.Equal(UpdateCheckStatus.UpdateAvailable, result.Status);
        Assert.True(result.ShouldNotify);
        UpdateNotice notice = result.Notice!;
        // Canonical offered version, the installed version from the options, and not mandatory.
        Assert.Equal(("1.2.0", "1.0.0", false), (notice.Version, notice.InstalledVersion, notice.IsMandatory));
        Assert.Equal(new DateTime(2026, 2, 20), notice.ReleaseDate);
        Assert.Equal("https://downloads.jaldara.com/whyhidden/1.2.0.msi", notice.DownloadUrl);
        // The digest is lower-cased.
        Assert.Equal(new string('a', 64), notice.Sha256);
        Assert.Equal("Lormetra.WhyHidden-v1.2.0.msi", notice.FileName);
        // Angle brackets are removed while the tag letters stay, the blank line is dropped, and
        // the tab becomes a space.
        Assert.Equal(new[] { "Faster bdiagnosis/b", "Fix crash" }, notice.ChangelogLines);
        // The user agent carries plugin/installed-version.
        Assert.Contains("Lormetra.WhyHidden/1.0.0", _server.UserAgent);
        UpdateState state = Store.Load(Plugin);
        // LastNotifiedVersion is canonical, LastSeenLatest keeps the manifest's raw "v1.2", and
        // LastCheckUtc is the clock.
        Assert.Equal(("1.2.0", "v1.2", T0), (state.LastNotifiedVersion, state.LastSeenLatest, state.LastCheckUtc));

        // The same offer found again is not prompted again.
        Assert.False((await Check(force: true)).ShouldNotify);
    }

    [Fact]
    public async Task Notice_drops_links_digests_and_file_names_it_does_not_trust()
    {
        // The link's host only starts like the vendor's, the digest is not hex, the file name
        // climbs a folder, and the date is not zero-padded; each field becomes null.
        _server.Body = Manifest(Release("2.0.0",
            ",\"downloadUrl\":\"https://downloads.jaldara.com.evil.example/a.msi\",\"sha256\":\"xyz\",\"fileName\":\"..\\\\a.msi\",\"releaseDate\":\"2026-2-1\""));

        UpdateNotice notice = (await Check(force: true)).Notice!;

        Assert.Equal((null, null, null, null), (notice.DownloadUrl, notice.Sha256, notice.FileName, notice.ReleaseDate));
    }

    [Theory]
    [InlineData("{\"version\":\"1.0.0\"}", "2025", UpdateCheckStatus.UpToDate)]
    [InlineData("{\"version\":\"2.0.0\",\"revitVersions\":[\"2023\"]}", "2023", UpdateCheckStatus.NoCompatibleRelease)]
    public async Task Nothing_newer_for_this_host(string latest, string historyRevit, UpdateCheckStatus expected)
    {
        // An old critical release does not force an offer once a newer one is installed.
        _server.Body = Manifest(latest, $"{{\"version\":\"0.9.0\",\"critical\":true,\"revitVersions\":[\"{historyRevit}\"]}}");

        UpdateCheckResult result = await Check(force: true);

        // In the first case, latest equals the installed 1.0.0. In the second, the newer release
        // and the history entry both target a year other than the host's 2025.
        Assert.Equal(expected, result.Status);
        Assert.Null(result.Notice);
        // A successful check records LastCheckUtc even when nothing is offered.
        Assert.Equal(T0, Store.Load(Plugin).LastCheckUtc);
    }

    [Theory]
    [InlineData(",\"critical\":true")]
    [InlineData(",\"minimumVersion\":\"1.1.0\"")]
    public async Task Mandatory_release_ignores_a_skipped_version(string mandatoryField)
    {
        // Skipping works before any manifest has been fetched.
        Assert.True(Checker().SkipVersion(Plugin, "1.2.0"));
        _server.Body = Manifest(Release("1.2.0"), Release("1.1.0"));
        Assert.Equal(UpdateCheckStatus.SkippedByUser, (await Check(force: true)).Status);

        // Marking history entry 1.1.0 critical, or requiring minimum 1.1.0 over the installed
        // 1.0.0, makes the 1.2.0 offer mandatory.
        _server.Body = Manifest(Release("1.2.0"), Release("1.1.0", mandatoryField));
        UpdateCheckResult first = await Check(force: true);
        // A mandatory offer notifies again, even though the version was already notified.
        UpdateCheckResult again = await Check(force: true);

        Assert.Equal(UpdateCheckStatus.UpdateAvailable, first.Status);
        Assert.True(first.Notice!.IsMandatory);
        Assert.True(again.ShouldNotify);
    }

    [Fact]
    public async Task Skip_version_is_stored_canonically_and_only_skips_that_version()
    {
        UpdateChecker checker = Checker();
        // A plugin name with path separators and a version that does not parse are both refused,
        // and nothing is written.
        Assert.False(checker.SkipVersion("../escape", "1.2.0"));
        Assert.False(checker.SkipVersion(Plugin, "next"));
        Assert.False(File.Exists(Store.GetFilePath(Plugin)));

        // "v1.2" is stored as 1.2.0.
        Assert.True(checker.SkipVersion(Plugin, "v1.2"));
        Assert.Equal("1.2.0", Store.Load(Plugin).SkippedVersion);

        _server.Body = Manifest(Release("1.2.0"));
        Assert.Equal(UpdateCheckStatus.SkippedByUser, (await Check(force: true)).Status);
        _server.Body = Manifest(Release("1.3.0"), Release("1.2.0"));
        // A newer release is not covered by the skip.
        Assert.Equal("1.3.0", (await Check(force: true)).Notice!.Version);
    }

    [Theory]
    [InlineData("")]
    [InlineData("not json")]
    [InlineData("[]")]
    [InlineData("{\"plugin\":\"x\"}")]
    [InlineData("{\"latest\":\"1.2.0\"}")]
    [InlineData("{\"latest\":{\"version\":\"one\"}}")]
    [InlineData("{\"latest\":{\"version\":\"1.0.0\"},\"x\":[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]}")]
    public async Task Manifests_the_parser_refuses_fail_the_check_and_count_as_an_attempt(string json)
    {
        // Refused inputs: empty text, non-JSON, an array root, no latest, latest as a string, a
        // non-version, and a deeply nested array beside an otherwise valid latest.
        Assert.False(ManifestParser.TryParse(json, out _));
        _server.Body = json;

        UpdateCheckResult result = await Check(force: true);

        Assert.Equal((UpdateCheckStatus.Failed, UpdateCheckFailure.BadManifest), (result.Status, result.Failure));
        UpdateState state = Store.Load(Plugin);
        // A failed check records only LastAttemptUtc and leaves LastCheckUtc null.
        Assert.Equal((null, T0), (state.LastCheckUtc, state.LastAttemptUtc));
    }

    [Fact]
    public void Parser_keeps_good_history_entries_and_reads_numbers_and_defaults()
    {
        // schemaVersion 0 reads as 1 and the padded version is accepted. Of the years, the blank
        // string and the boolean are dropped while the number becomes "2025", and bad history
        // entries are skipped rather than failing the parse.
        Assert.True(ManifestParser.TryParse(
            "{\"schemaVersion\":0,\"latest\":{\"version\":\" 1.2.0 \",\"revitVersions\":[2025,\" \",true]},\"history\":[{\"version\":\"bad\"},3,{\"version\":\"1.1.0\"}]}",
            out ReleaseManifest? manifest));
        Assert.Equal(1, manifest.SchemaVersion);
        Assert.Equal(new[] { "2025" }, manifest.Latest.RevitVersions);
        Assert.Equal("1.1.0", Assert.Single(manifest.History).Version);
    }

    [Theory]
    [InlineData("1", true)]
    [InlineData(" TRUE ", true)]
    [InlineData("0", false)]
    [InlineData("yes", false)]
    public async Task Disable_variable_stops_the_check_before_any_fetch(string value, bool disabled)
    {
        // "1" and " TRUE " disable (trimmed, any case); "0" and "yes" do not.
        _env = value;
        _server.Body = Manifest(Release("1.0.0"));

        UpdateCheckResult result = await Check(force: true);

        Assert.Equal(disabled ? UpdateCheckStatus.Disabled : UpdateCheckStatus.UpToDate, result.Status);
        // When disabled, the handler is never called.
        Assert.Equal(disabled ? 0 : 1, _server.Requests);
    }

    [Fact]
    public async Task Check_that_is_not_due_yet_does_not_fetch()
    {
        _server.Body = Manifest(Release("1.0.0"));
        // With no state, the first unforced check fetches.
        Assert.Equal(UpdateCheckStatus.UpToDate, (await Check()).Status);

        // 23 hours later it is not due, yet at 24 hours it fetches, so the check interval is over
        // 23 and at most 24 hours.
        _now = T0.AddHours(23);
        Assert.Equal(UpdateCheckStatus.NotDue, (await Check()).Status);
        Assert.Equal(1, _server.Requests);

        // After a failure the shorter retry interval governs, even once the check interval has passed.
        _now = T0.AddHours(24);
        _server.Status = HttpStatusCode.InternalServerError;
        Assert.Equal(UpdateCheckFailure.HttpError, (await Check()).Failure);
        // 29 hours is 5 hours after the failure and not due; 30 hours is 6 hours after and
        // retries, so the retry interval is over 5 and at most 6 hours.
        _now = T0.AddHours(29);
        Assert.Equal(UpdateCheckStatus.NotDue, (await Check()).Status);
        _now = T0.AddHours(30);
        _server.Status = HttpStatusCode.OK;
        Assert.Equal(UpdateCheckStatus.UpToDate, (await Check()).Status);
        // Three fetches: the first check, the failed one and the retry.
        Assert.Equal(3, _server.Requests);
    }

    [Fact]
    public async Task Unusable_options_and_oversized_manifests_are_reported()
    {
        UpdateChecker checker = Checker();
        // Null options, remote plain http and a non-version installed value are all refused before
        // any request.
        Assert.Equal(UpdateCheckStatus.InvalidOptions, (await checker.CheckAsync(null!)).Status);
        Assert.Equal(UpdateCheckStatus.InvalidOptions, (await checker.CheckAsync(new UpdateCheckOptions
        {
            PluginName = Plugin, InstalledVersion = "1.0.0", ManifestUrl = "http://downloads.jaldara.com/releases.json", Force = true
        })).Status);
        Assert.Equal(UpdateCheckStatus.InvalidOptions, (await Check(force: true, installed: "latest")).Status);
        Assert.Equal(0, _server.Requests);

        // A 300,000-character changelog pushes the body over the size limit.
        _server.Body = Manifest(Release("1.0.0", ",\"changelog\":[\"" + new string('x', 300_000) + "\"]"));
        Assert.Equal(UpdateCheckFailure.TooLarge, (await Check(force: true)).Failure);
    }

    /// <summary>
    /// Setting RequestMessage lets the response report the address it answered.
    /// </summary>
    private sealed class ManifestHandler : HttpMessageHandler
    {
        public string Body { get; set; } = string.Empty;
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;
        public int Requests { get; private set; }
        public string UserAgent { get; private set; } = string.Empty;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Counting every call lets tests assert that no fetch happened.
            Requests++;
            UserAgent = request.Headers.UserAgent.ToString();
            return Task.FromResult(new HttpResponseMessage(Status)
            {
                RequestMessage = request,
                Content = new StringContent(Body, Encoding.UTF8, "application/json")
            });
        }
    }
}
