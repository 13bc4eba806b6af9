/*
 * Runs the manual and auto mode pipeline against the fixture's local static server. It scans
 * plugins laid out in a temp folder, evaluates them against the served manifests, downloads and
 * verifies a package, and writes the install job. It also covers auto mode's once-per-session
 * store and its off switch. Each test instance has its own temp folder, and LayOutInstalledPlugins
 * rebuilds the same layout in it on every call. Package downloads go through ToLocalServerHandler,
 * which sends requests for the vendor download host to the local server.
 */
using System.Text.Json;
using Lormetra.Updater;

namespace Lormetra.UpdateManager.Core.Tests;

/// <summary>The Core work behind the manual and auto modes, against the static update server.</summary>
public sealed class ManualAndAutoModeTests(UpdateServerFixture server) : IClassFixture<UpdateServerFixture>, IDisposable
{
    /// <summary>
    /// Created per test instance and removed with everything in it by Dispose.
    /// </summary>
    private readonly string _temp = Directory.CreateTempSubdirectory("lormetra-um-").FullName;

    public void Dispose() => Directory.Delete(_temp, recursive: true);

    [Fact]
    public async Task ScansInstalledPluginsAndEvaluatesThemAgainstTheServedManifests()
    {
        var installed = LayOutInstalledPlugins().Scan();

        Assert.Equal(new[] { "Lormetra.WhyHidden", "Lormetra.Segments", "Lormetra.WhatsChanged", "Lormetra.ModelGuard" },
            installed.Select(p => p.Product.PluginName));
        // The first plugin, installed in two year folders, becomes one entry with both years. Its
        // minimum installed version is the older 1.0.0 from the 2024 folder.
        Assert.Equal(new[] { "2024", "2025" }, installed[0].InstalledRevitYears);
        Assert.Equal("1.0.0", installed[0].MinimumInstalledVersion);
        // The bundle under ApplicationPlugins marks the fourth plugin as managed by the app store.
        Assert.True(installed[3].IsManagedByAppStore);

        var store = new UpdateStateStore(Path.Combine(_temp, "state"));
        // The fixture's ManifestUrl is passed as a method group, mapping each product to its
        // manifest address.
        var report = await new BatchUpdateEvaluator(store).EvaluateAsync(installed, server.ManifestUrl);

        // The first plugin is offered 1.2.0 over 1.0.0 and 1.1.0, and the second's served 2.0.0
        // equals its installed 2.0.0. The third is offered 1.0.0 over 0.9.0, and the fourth is
        // reported as store-managed.
        Assert.Equal(
            new[] { PluginEvaluationStatus.UpdateAvailable, PluginEvaluationStatus.UpToDate, PluginEvaluationStatus.UpdateAvailable, PluginEvaluationStatus.ManagedByAppStore },
            report.Entries.Select(e => e.Status));
        // Candidates holds only plugins with an update, so index 0 is the first plugin.
        var whyHidden = report.Candidates[0];
        Assert.Equal("1.2.0", whyHidden.Notice.Version);
        // Both slots are offered 1.2.0; the notice of the older slot is kept.
        Assert.Equal("1.0.0", whyHidden.Notice.InstalledVersion);
        Assert.Equal(new[] { "2024", "2025" }, whyHidden.TargetRevitYears);
        // The digest is kept in the manifest's lower case.
        Assert.Equal(UpdateServerFixture.WhyHiddenSha, whyHidden.Notice.Sha256);
        // Evaluation writes the latest version it saw into the state store.
        Assert.Equal("1.2.0", store.Load("Lormetra.WhyHidden").LastSeenLatest);
    }

    [Fact]
    public async Task DownloadsTheCandidatePackageAndVerifiesItsSha256()
    {
        var candidate = (await EvaluateAsync()).Candidates[0];
        var downloader = Downloader(new ToLocalServerHandler(server.BaseUri));

        // The downloader's DownloadAsync is passed as a delegate, and the signature check is
        // stubbed to Valid.
        var outcome = await VerifiedPackagePreparer.VerifyDownloadedPackageAsync(
            candidate, downloader.DownloadAsync, _ => new AuthenticodeResult(AuthenticodeStatus.Valid), null, CancellationToken.None);

        Assert.True(outcome.IsReady);
        // The file is saved under downloads\<plugin>\ with the manifest's file name.
        Assert.Equal(Path.Combine(_temp, "downloads", "Lormetra.WhyHidden", "Lormetra.WhyHidden-v1.2.0.msi"), outcome.FilePath);
        Assert.Equal(UpdateServerFixture.WhyHiddenPackage, File.ReadAllBytes(outcome.FilePath!));
        // A file already there with the right digest is reused.
        Assert.True((await downloader.DownloadAsync(candidate)).FromCache);
    }

    [Fact]
    public void WritesTheInstallJobFileForTheVerifiedPackages()
    {
        // The MSI file is never created, because writing a job only records its path.
        var msi = Path.Combine(_temp, "Lormetra.WhyHidden-v1.2.0.msi");
        // The upper-case digest and the duplicated, unsorted years check that writing normalizes
        // them.
        var package = new PreparedInstallPackage("Lormetra.WhyHidden", "1.2.0", msi, UpdateServerFixture.WhyHiddenSha.ToUpperInvariant(), new[] { "2025", "2024", "2025" });
        var logs = Path.Combine(_temp, "logs");
        var jobPath = Path.Combine(_temp, "jobs", $"install-job-{Guid.NewGuid():N}.json");

        // Neither the jobs nor the logs folder exists beforehand, so WriteJobFile must produce the
        // job file in a folder the test never created.
        InstallJobPlanner.WriteJobFile(InstallJobPlanner.CreateJob(new[] { package }, logs, agentModePresent: false), jobPath);

        using var written = JsonDocument.Parse(File.ReadAllText(jobPath));
        // Property names are written in camel case.
        Assert.False(written.RootElement.GetProperty("agentModePresent").GetBoolean());
        var item = written.RootElement.GetProperty("items")[0];
        Assert.Equal("Lormetra.WhyHidden", item.GetProperty("pluginName").GetString());
        Assert.Equal(msi, item.GetProperty("msiPath").GetString());
        // The digest is written in lower case.
        Assert.Equal(UpdateServerFixture.WhyHiddenSha, item.GetProperty("expectedSha256").GetString());
        // The years are deduplicated and sorted.
        Assert.Equal(new[] { "2024", "2025" }, item.GetProperty("targetRevitYears").EnumerateArray().Select(y => y.GetString()));
        // A log path is generated in the logs folder, named after the plugin.
        Assert.StartsWith(Path.Combine(logs, "Lormetra.WhyHidden-"), item.GetProperty("logPath").GetString());
    }

    [Fact]
    public async Task AutoModeChecksEachHostSessionOnce()
    {
        var file = Path.Combine(_temp, "checked-revit-pids.json");
        var store = new RevitPidSessionStore(file);
        // The current process's pid is used so its start time can be read; a session is matched on
        // pid plus start time.
        Assert.False(store.HasAlreadyChecked(Environment.ProcessId));
        store.MarkChecked(Environment.ProcessId);
        // A new store on the same file sees the mark, so marks are kept on disk.
        Assert.True(new RevitPidSessionStore(file).HasAlreadyChecked(Environment.ProcessId));

        // The same pid with another start time is a new host session; a pid whose start can't be read is never trusted.
        Assert.False(new RevitPidSessionStore(file, _ => 42, () => DateTime.UtcNow).HasAlreadyChecked(Environment.ProcessId));
        // A reader that returns null makes even a just-marked pid read as unchecked.
        var gone = new RevitPidSessionStore(file, _ => null, () => DateTime.UtcNow);
        gone.MarkChecked(7);
        Assert.False(gone.HasAlreadyChecked(7));

        // The off switch skips the check: no network, no state.
        Assert.True(BatchUpdateEvaluator.IsDisabledByEnvironment(_ => "true"));
        var stateDir = Path.Combine(_temp, "state");
        // The fourth argument is the environment reader, and "1" disables as well.
        var disabled = await new BatchUpdateEvaluator(new UpdateStateStore(stateDir), null, null, _ => "1")
            .EvaluateAsync(LayOutInstalledPlugins().Scan(), server.ManifestUrl);
        Assert.Empty(disabled.Candidates);
        Assert.All(disabled.Entries, e => Assert.Equal(PluginEvaluationStatus.Disabled, e.Status));
        // Passes whether the state folder is missing or empty.
        Assert.False(Directory.Exists(stateDir) && Directory.EnumerateFiles(stateDir).Any());
    }

    [Fact]
    public async Task RefusesPackagesWithAWrongDigestAnUntrustedLinkOrABadSignature()
    {
        var report = await EvaluateAsync();
        var downloads = Path.Combine(_temp, "downloads");

        // Candidate 1 is the third plugin, because the second is up to date; its served bytes do
        // not match the manifest digest.
        var mismatch = await Downloader(new ToLocalServerHandler(server.BaseUri)).DownloadAsync(report.Candidates[1]);
        Assert.Equal(PackageDownloadStatus.Sha256Mismatch, mismatch.Status);
        // The mismatching download is not left behind; the plugin folder exists but is empty.
        Assert.Empty(Directory.EnumerateFiles(Path.Combine(downloads, "Lormetra.WhatsChanged")));

        // Served from somewhere other than the vendor's download host, as after a redirect.
        var redirected = await Downloader(new ToLocalServerHandler(server.BaseUri, keepAddress: false)).DownloadAsync(report.Candidates[0]);
        Assert.Equal(PackageDownloadStatus.InvalidUrl, redirected.Status);

        // A manifest link the link policy refuses never reaches the notice, so nothing is fetched.
        SemVer.TryParse("1.0.0", out var installedVersion);
        // The release link points straight at the local server. The test expects
        // UpdateNotice.Create to drop it, so the candidate carries no link.
        var loopbackLink = UpdateNotice.Create(new ReleaseInfo
        {
            Version = "1.2.0",
            DownloadUrl = new Uri(server.BaseUri, "Lormetra.WhyHidden/Lormetra.WhyHidden-v1.2.0.msi").AbsoluteUri,
            Sha256 = UpdateServerFixture.WhyHiddenSha,
        }, installedVersion, isMandatory: false);
        var candidate = new PluginUpdateCandidate(report.Candidates[0].Product, null!, loopbackLink, new[] { "2024" });
        Assert.Equal(PackageDownloadStatus.InvalidUrl, (await Downloader(new ToLocalServerHandler(server.BaseUri)).DownloadAsync(candidate)).Status);

        // The digest is right but the signature check says WrongThumbprint, so nothing is ready
        // and no file path is returned.
        var wrongSigner = await VerifiedPackagePreparer.VerifyDownloadedPackageAsync(
            report.Candidates[0], Downloader(new ToLocalServerHandler(server.BaseUri)).DownloadAsync,
            _ => new AuthenticodeResult(AuthenticodeStatus.WrongThumbprint), null, CancellationToken.None);
        Assert.False(wrongSigner.IsReady);
        Assert.Null(wrongSigner.FilePath);
        Assert.Equal(AuthenticodeStatus.WrongThumbprint, wrongSigner.AuthenticodeStatus);

        // A manifest address that is plain http to a remote host is refused before any request.
        var remote = await new BatchUpdateEvaluator(new UpdateStateStore(Path.Combine(_temp, "state")))
            .EvaluateAsync(LayOutInstalledPlugins().Scan().Take(1).ToList(), _ => new Uri("http://updates.example/releases.json"));
        Assert.Equal(PluginEvaluationStatus.Failed, Assert.Single(remote.Entries).Status);
    }

    private Task<BatchUpdateReport> EvaluateAsync() =>
        new BatchUpdateEvaluator(new UpdateStateStore(Path.Combine(_temp, "state"))).EvaluateAsync(LayOutInstalledPlugins().Scan(), server.ManifestUrl);

    /// <summary>
    /// Uses the default maximum package size and a 10-second timeout.
    /// </summary>
    private PackageDownloader Downloader(HttpMessageHandler handler) =>
        new(Path.Combine(_temp, "downloads"), handler, PackageDownloader.DefaultMaxPackageBytes, TimeSpan.FromSeconds(10));

    /// <summary>
    /// ProgramData's Addins\&lt;year&gt; and ApplicationPlugins folders in the temp dir; the
    /// scanner reads each DLL's version, which these stand-in DLLs hold as text.
    /// </summary>
    private PluginInstallationScanner LayOutInstalledPlugins()
    {
        var addins = Path.Combine(_temp, "Addins");
        Install(addins, "2024", "Lormetra.WhyHidden", "1.0.0");
        Install(addins, "2025", "Lormetra.WhyHidden", "1.1.0");
        Install(addins, "2025", "Lormetra.Segments", "2.0.0");
        Install(addins, "2024", "Lormetra.WhatsChanged", "0.9.0");
        // A bundle folder with PackageContents.xml is the app-store layout checked at index 3.
        var bundle = Directory.CreateDirectory(Path.Combine(_temp, "ApplicationPlugins", "Lormetra.ModelGuard.bundle")).FullName;
        File.WriteAllText(Path.Combine(bundle, "PackageContents.xml"), "<ApplicationPackage />");
        return new PluginInstallationScanner(addins, Path.Combine(_temp, "ApplicationPlugins"), File.ReadAllText);
    }

    private static void Install(string addins, string year, string plugin, string version)
    {
        var dir = Directory.CreateDirectory(Path.Combine(addins, year)).FullName;
        // The .addin manifest's Assembly element names the DLL whose version the scanner reads.
        File.WriteAllText(Path.Combine(dir, plugin + ".addin"), $"<RevitAddIns><AddIn Type=\"Application\"><Assembly>{plugin}.dll</Assembly></AddIn></RevitAddIns>");
        File.WriteAllText(Path.Combine(dir, plugin + ".dll"), version);
    }
}
