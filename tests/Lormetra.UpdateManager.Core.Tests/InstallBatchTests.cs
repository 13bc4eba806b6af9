/*
 * Covers the elevated install-batch path at the unit level. It loads and validates a job file,
 * builds msiexec arguments and maps exit codes, and runs a batch through BatchInstallExecutor with
 * an injected signature check and msiexec runner. It also decides where the elevated worker may
 * run and parses the command line. Each test instance works in its own temp folder, which Dispose
 * deletes, so tests share no files. The Package and Item helpers produce packages with real
 * SHA-256 digests and items whose defaults pass validation, so each refusal case changes one
 * field.
 */
using System.Security.Cryptography;
using System.Text;

namespace Lormetra.UpdateManager.Core.Tests;

/// <summary>The Core work behind the install-batch mode (the elevated worker), and the command line that selects it.</summary>
public sealed class InstallBatchTests : IDisposable
{
    /// <summary>
    /// The jobs folder that IsAllowedJobFilePath accepts; file names are appended to it by
    /// concatenation, so the trailing backslash is required.
    /// </summary>
    private const string Jobs = @"C:\Users\u\AppData\Local\Lormetra\Updater\jobs\";
    /// <summary>
    /// A package path in the accepted layout
    /// downloads\&lt;plugin&gt;\&lt;plugin&gt;-v&lt;version&gt;.msi; Item uses it by default so
    /// only the field under test differs.
    /// </summary>
    private const string Msi = @"C:\Users\u\AppData\Local\Lormetra\Updater\downloads\Lormetra.WhyHidden\Lormetra.WhyHidden-v1.2.0.msi";
    /// <summary>
    /// 64 hex characters, the length of a SHA-256 hex digest, kept lower case so tests can see
    /// validation lower-case the upper-case form written into the job file.
    /// </summary>
    private static readonly string Sha = new('c', 64);
    /// <summary>
    /// xUnit creates one instance per test, so every test gets a fresh folder.
    /// </summary>
    private readonly string _temp = Directory.CreateTempSubdirectory("lormetra-batch-").FullName;

    public void Dispose() => Directory.Delete(_temp, recursive: true);

    [Fact]
    public void LoadsAndValidatesAnInstallJobFile()
    {
        // The file name follows install-job-<32 hex>, which is what the N format of a Guid yields.
        var jobPath = Path.Combine(_temp, $"install-job-{Guid.NewGuid():N}.json");
        // The JSON is deliberately untidy: a lower-case plugin name, a space-padded version, an
        // upper-case digest, a log path outside the logs folder, unsorted years and
        // agentModePresent false. The asserts below expect validation to normalize or replace each
        // of these.
        File.WriteAllText(jobPath, $$"""
            {"createdUtc":"2026-12-14T10:00:00Z","agentModePresent":false,"items":[
              {"pluginName":"lormetra.whyhidden","targetVersion":" 1.2.0 ","msiPath":{{JsonString(Msi)}},"expectedSha256":"{{Sha.ToUpperInvariant()}}",
               "logPath":"C:\\elsewhere.log","targetRevitYears":["2025","2024"]}]}
            """);

        // Loading keeps the raw values; the package path survives the round trip because
        // JsonString escaped its backslashes.
        Assert.True(InstallJobPlanner.TryLoadJobFile(jobPath, out var job));
        Assert.Equal(Msi, Assert.Single(job.Items).MsiPath);

        // The agent-mode flag passed here wins over the false stored in the file, as the
        // AgentModePresent assert shows.
        var result = InstallJobValidator.Validate(job, @"C:\ProgramData\Lormetra\Updater\logs", agentModePresent: true);
        // Job and package paths must be plain drive-rooted Windows paths, so off Windows every item is refused there.
        Assert.Equal(OperatingSystem.IsWindows(), result.IsValid);
        if (!result.IsValid)
        {
            // The refusal names the plugin in its canonical casing, not the lower-case form from
            // the file.
            Assert.Equal("Package path for Lormetra.WhyHidden is outside the allowed folder.", result.Reason);
            return;
        }

        var item = Assert.Single(result.Job!.Items);
        Assert.True(result.Job.AgentModePresent);
        // Canonical plugin name, trimmed version and lower-case digest.
        Assert.Equal(("Lormetra.WhyHidden", "1.2.0", Sha), (item.PluginName, item.TargetVersion, item.ExpectedSha256));
        // The years come back sorted ascending.
        Assert.Equal(new[] { "2024", "2025" }, item.TargetRevitYears);
        // The log path from the file is discarded and a new one is made in the given logs folder,
        // starting with the plugin name and a dash.
        Assert.StartsWith(@"C:\ProgramData\Lormetra\Updater\logs\Lormetra.WhyHidden-", item.LogPath);
    }

    [Fact]
    public void BuildsTheMsiexecCommandLineAndMapsItsExitCodes()
    {
        // The MSI and log paths are quoted, and the years are trimmed, deduplicated (" 2025"
        // counts as "2025") and sorted. Each year yields one install property and one ADDLOCAL
        // feature after MainProduct, and the agent-mode property is 0.
        Assert.Equal(
            "/i \"C:\\p\\A.msi\" /passive /norestart /l*v \"C:\\l\\a.log\" INSTALL_REVIT2024=1 INSTALL_REVIT2025=1 ADDLOCAL=MainProduct,FeatureRevit2024,FeatureRevit2025 LORMETRA_AGENT_MODE=0",
            MsiArgumentBuilder.BuildInstallArguments(@"C:\p\A.msi", @"C:\l\a.log", new[] { "2025", "2024", " 2025" }, agentModePresent: false));
        // With agent mode present, FeatureAgentMode ends the ADDLOCAL list, and the string ends
        // there, with no agent-mode property after it.
        Assert.EndsWith("ADDLOCAL=MainProduct,FeatureRevit2026,FeatureAgentMode",
            MsiArgumentBuilder.BuildInstallArguments(@"C:\p\A.msi", @"C:\l\a.log", new[] { "2026" }, agentModePresent: true));
        // A double quote in the path would end the quoted argument early, so it is rejected; a
        // non-.msi extension and a two-digit year are rejected too.
        Assert.Throws<ArgumentException>(() => MsiArgumentBuilder.BuildInstallArguments("C:\\p\\A\".msi", "l", new[] { "2024" }, false));
        Assert.Throws<ArgumentException>(() => MsiArgumentBuilder.BuildInstallArguments(@"C:\p\A.exe", "l", new[] { "2024" }, false));
        Assert.Throws<ArgumentException>(() => MsiArgumentBuilder.BuildInstallArguments(@"C:\p\A.msi", "l", new[] { "24" }, false));

        // Each row is the exact tuple Map must return for that exit code. 3010 and 1641 are
        // successes that need a reboot, 1223 and 1602 both mean the user cancelled, 1618 means
        // another install is running, and 1603 is a plain failure.
        var table = new (int Code, MsiOutcomeKind Kind, bool Success, bool Reboot)[]
        {
            (0, MsiOutcomeKind.Success, true, false),
            (3010, MsiOutcomeKind.SuccessRebootRequired, true, true),
            (1641, MsiOutcomeKind.SuccessRebootInitiated, true, true),
            (1223, MsiOutcomeKind.CancelledByUser, false, false),
            (1602, MsiOutcomeKind.CancelledByUser, false, false),
            (1618, MsiOutcomeKind.AnotherInstallInProgress, false, false),
            (1603, MsiOutcomeKind.Failed, false, false),
        };
        foreach (var row in table)
        {
            var outcome = MsiExitCodeMapper.Map(row.Code);
            // Comparing whole tuples also checks that ExitCode echoes the input code.
            Assert.Equal(row, (outcome.ExitCode, outcome.Kind, outcome.IsSuccess, outcome.RebootRequired));
        }
    }

    [Fact]
    public async Task ExecutorStagesReverifiesAndInstallsEachItemInOrder()
    {
        // Each package sits under downloads\<plugin>\ like a real download, with its true digest
        // (see Package).
        var downloads = Directory.CreateDirectory(Path.Combine(_temp, "downloads")).FullName;
        var packages = new[] { "Lormetra.WhyHidden", "Lormetra.Segments", "Lormetra.WhatsChanged", "Lormetra.ModelGuard" }
            .Select(plugin => Package(downloads, plugin)).ToArray();
        // The job stores each package's digest now, so the append below leaves the second
        // package's bytes no longer matching its recorded digest.
        var job = InstallJobPlanner.CreateJob(packages, Path.Combine(_temp, "logs"), agentModePresent: false);
        // Segments' package changes after the job was written; ModelGuard's is signed by someone else.
        File.AppendAllText(packages[1].MsiPath, "tampered");
        // The test does not create this folder, yet the final EnumerateFiles check needs it to
        // exist after the run.
        var packageRoot = Path.Combine(_temp, "run", "packages");
        var runs = new List<string>();
        // Only two msiexec runs are expected, because two items fail verification. The first run
        // gets 0 and the second 3010; an unexpected third run would throw on Dequeue.
        var exitCodes = new Queue<int>(new[] { 0, 3010 });
        // The signature stub fails only paths containing the last plugin's name. The runner stub
        // records the argument string and ignores the cancellation token.
        var executor = new BatchInstallExecutor(
            packageRoot,
            path => new AuthenticodeResult(path.Contains("ModelGuard") ? AuthenticodeStatus.WrongThumbprint : AuthenticodeStatus.Valid),
            (arguments, _) =>
            {
                runs.Add(arguments);
                return Task.FromResult(exitCodes.Dequeue());
            });
        var progress = new Recorder();

        // Items run one after another; a failed verification skips that item's install but the
        // batch carries on.
        var summary = await executor.ExecuteAsync(job, progress, CancellationToken.None);

        // Each item reports Verifying, then either VerificationFailed or Installing followed by
        // its result; item 2 gets SucceededRebootRequired from exit code 3010.
        Assert.Equal(
            new[]
            {
                "0 Verifying", "0 Installing", "0 Succeeded",
                "1 Verifying", "1 VerificationFailed",
                "2 Verifying", "2 Installing", "2 SucceededRebootRequired",
                "3 Verifying", "3 VerificationFailed",
            },
            progress.Reports.Select(p => p.ItemIndex + " " + p.State));
        // Report 7 is item 2's final report, and it carries the mapped outcome.
        Assert.Equal(3010, progress.Reports[7].Outcome!.ExitCode);
        // msiexec runs the copy staged in the protected package folder, which is removed afterwards.
        Assert.Equal(2, runs.Count);
        // The first run installs the staged copy under packageRoot, which keeps the original file
        // name, and not the file in downloads.
        Assert.StartsWith($"/i \"{Path.Combine(packageRoot, "Lormetra.WhyHidden-v1.0.0.msi")}\" /passive", runs[0]);
        // The second run belongs to item 2, because item 1 never reached install.
        Assert.Contains(job.Items[2].LogPath, runs[1]);
        Assert.Empty(Directory.EnumerateFiles(packageRoot));
        // The two verification failures count as failures, nothing was cancelled, and the 3010
        // result sets RebootRequired.
        Assert.Equal((2, 2, 0, true), (summary.SucceededCount, summary.FailedCount, summary.CancelledCount, summary.RebootRequired));
    }

    [Fact]
    public void RefusesBadJobFilesAndJobContent()
    {
        // The name has the accepted shape, but the file does not exist yet, so the first load
        // fails.
        var file = Path.Combine(_temp, "install-job-0123456789abcdef0123456789abcdef.json");
        Assert.False(InstallJobPlanner.TryLoadJobFile(file, out _));
        // A job with an empty item list is refused at load.
        File.WriteAllText(file, "{\"items\":[]}");
        Assert.False(InstallJobPlanner.TryLoadJobFile(file, out _));
        // Truncated JSON.
        File.WriteAllText(file, "{\"items\":[");
        Assert.False(InstallJobPlanner.TryLoadJobFile(file, out _));
        // Otherwise well-formed JSON padded past MaxJobFileBytes is refused on size alone.
        File.WriteAllText(file, "{\"items\":[{}]," + new string(' ', InstallJobPlanner.MaxJobFileBytes) + "}");
        Assert.False(InstallJobPlanner.TryLoadJobFile(file, out _));

        const string logs = @"C:\ProgramData\Lormetra\Updater\logs";
        // Each case changes one field of Item()'s valid defaults. These checks run before the
        // package path check, so their own reasons show even off Windows, where every package path
        // is refused.
        Assert.Equal("The job has no items.", InstallJobValidator.Validate(new InstallJob(), logs, false).Reason);
        // Nine copies of one item are over the item limit.
        Assert.Equal("The job has too many items.", InstallJobValidator.Validate(Job(Enumerable.Repeat(Item(), 9).ToArray()), logs, false).Reason);
        Assert.Equal("Unknown plugin in the job.", InstallJobValidator.Validate(Job(Item(plugin: "Lormetra.Other")), logs, false).Reason);
        Assert.Equal("Invalid version for Lormetra.WhyHidden.", InstallJobValidator.Validate(Job(Item(version: "next")), logs, false).Reason);
        Assert.Equal("Invalid SHA-256 for Lormetra.WhyHidden.", InstallJobValidator.Validate(Job(Item(sha: "abc")), logs, false).Reason);
        Assert.Equal("Package path for Lormetra.WhyHidden is outside the allowed folder.",
            InstallJobValidator.Validate(Job(Item(msi: @"C:\Temp\Lormetra.WhyHidden\Lormetra.WhyHidden-v1.2.0.msi")), logs, false).Reason);

        // Accepted only as ...\Lormetra\Updater\jobs\install-job-<32 hex>.json (drive-rooted, so on Windows only).
        Assert.Equal(OperatingSystem.IsWindows(), InstallJobValidator.IsAllowedJobFilePath(Jobs + "install-job-0123456789ABCDEF0123456789abcdef.json"));
        // A package path is accepted only in the named plugin's folder with a
        // <plugin>-v<version>.msi file name.
        Assert.Equal(OperatingSystem.IsWindows(), InstallJobValidator.IsAllowedPackagePath(Msi, "Lormetra.WhyHidden"));
        // Refused, in order: a short id, a different name, the wrong parent folder, a .. segment
        // even though it leads back into jobs, a relative path, and an alternate data stream
        // suffix.
        foreach (var refused in new[]
                 {
                     Jobs + "install-job-123.json",
                     Jobs + "other.json",
                     @"C:\Users\u\AppData\Local\Lormetra\Updater\install-job-0123456789abcdef0123456789abcdef.json",
                     Jobs + @"..\jobs\install-job-0123456789abcdef0123456789abcdef.json",
                     @"Lormetra\Updater\jobs\install-job-0123456789abcdef0123456789abcdef.json",
                     Jobs + "install-job-0123456789abcdef0123456789abcdef.json:stream",
                 })
        {
            // The path is passed as the assertion message so a failure names the case.
            Assert.False(InstallJobValidator.IsAllowedJobFilePath(refused), refused);
        }

        // The folder and file name must match the plugin passed in.
        Assert.False(InstallJobValidator.IsAllowedPackagePath(Msi, "Lormetra.Segments"));
        // A file name without a version is refused.
        Assert.False(InstallJobValidator.IsAllowedPackagePath(Msi.Replace("-v1.2.0", "-latest"), "Lormetra.WhyHidden"));
    }

    [Fact]
    public void DecidesHowTheElevatedWorkerGoesOn()
    {
        // Only the install directory is created; the runs root stays missing until the cleanup
        // part below.
        var installDir = Directory.CreateDirectory(Path.Combine(_temp, "Program Files", "Lormetra", "Updater")).FullName;
        var runs = Path.Combine(_temp, "ProgramData", "Lormetra", "Updater", "runs");
        var installDirs = new[] { installDir };

        // An unelevated process gets NotElevated even from the install directory, so elevation is
        // checked before location.
        Assert.Equal(ElevatedLaunchDecision.NotElevated, ElevatedBatchBootstrapper.Decide(installDir, false, installDirs, runs));
        // Elevated in an install directory means relaunch from a protected copy, and a trailing
        // separator still matches.
        Assert.Equal(ElevatedLaunchDecision.RelaunchFromProtectedCopy, ElevatedBatchBootstrapper.Decide(installDir + Path.DirectorySeparatorChar, true, installDirs, runs));
        // Only a direct child of runs named run- plus a non-empty suffix runs in place.
        Assert.Equal(ElevatedLaunchDecision.RunHere, ElevatedBatchBootstrapper.Decide(Path.Combine(runs, "run-0a1b"), true, installDirs, runs));
        // An empty suffix after run-, a folder nested inside a run, an unrelated folder and a
        // blank path are all untrusted.
        Assert.Equal(ElevatedLaunchDecision.UntrustedLocation, ElevatedBatchBootstrapper.Decide(Path.Combine(runs, "run-"), true, installDirs, runs));
        Assert.Equal(ElevatedLaunchDecision.UntrustedLocation, ElevatedBatchBootstrapper.Decide(Path.Combine(runs, "run-0a1b", "sub"), true, installDirs, runs));
        Assert.Equal(ElevatedLaunchDecision.UntrustedLocation, ElevatedBatchBootstrapper.Decide(Path.Combine(_temp, "Downloads"), true, installDirs, runs));
        Assert.Equal(ElevatedLaunchDecision.UntrustedLocation, ElevatedBatchBootstrapper.Decide(" ", true, installDirs, runs));

        // Four folders, of which three are backdated two days.
        var old = Directory.CreateDirectory(Path.Combine(runs, "run-old")).FullName;
        var kept = Directory.CreateDirectory(Path.Combine(runs, "run-kept")).FullName;
        var fresh = Directory.CreateDirectory(Path.Combine(runs, "run-fresh")).FullName;
        var other = Directory.CreateDirectory(Path.Combine(runs, "other")).FullName;
        foreach (var dir in new[] { old, kept, other })
        {
            Directory.SetLastWriteTimeUtc(dir, DateTime.UtcNow.AddDays(-2));
        }

        // With a one-day cutoff, only run-old is removed. run-kept is old but is the protected
        // current run, run-fresh is newer, and other lacks the run- prefix.
        ElevatedBatchBootstrapper.CleanupStaleRuns(runs, DateTime.UtcNow.AddDays(-1), kept);
        // Sorting the names keeps the check independent of enumeration order.
        Assert.Equal(new[] { "other", "run-fresh", "run-kept" }, Directory.EnumerateDirectories(runs).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void ParsesTheCommandLine()
    {
        // No arguments means manual mode, valid, with no host pid and no language override.
        var manual = CliArgumentsParser.Parse(Array.Empty<string>());
        Assert.Equal((UpdateManagerLaunchMode.Manual, true, (int?)null, (UiLanguage?)null), (manual.Mode, manual.IsValid, manual.RevitPid, manual.LanguageOverride));

        // Flags match case-insensitively and the later mode flag wins, so --manual then --AUTO
        // gives Auto; unknown flags are ignored without invalidating the parse.
        var auto = CliArgumentsParser.Parse(new[] { "--manual", "--AUTO", "--revit-pid", "4242", "--lang=ru", "--unknown" });
        Assert.Equal((UpdateManagerLaunchMode.Auto, true, (int?)4242, (UiLanguage?)UiLanguage.Ru), (auto.Mode, auto.IsValid, auto.RevitPid, auto.LanguageOverride));
        // A valid pid followed by a negative one leaves no pid at all.
        Assert.Null(CliArgumentsParser.Parse(new[] { "--revit-pid=7", "--revit-pid=-1" }).RevitPid);
        // An unsupported language code leaves no override.
        Assert.Null(CliArgumentsParser.Parse(new[] { "--lang", "de" }).LanguageOverride);

        // The job path is trimmed, and --lang still applies alongside batch mode.
        var batch = CliArgumentsParser.Parse(new[] { "--install-batch", " C:\\jobs\\install-job-x.json ", "--lang", "en" });
        Assert.Equal((UpdateManagerLaunchMode.InstallBatch, true, "C:\\jobs\\install-job-x.json", (UiLanguage?)UiLanguage.En),
            (batch.Mode, batch.IsValid, batch.InstallJobPath, batch.LanguageOverride));
        // Batch mode is invalid with no path, with an empty path even when another mode is also
        // given, or when given twice with the second value blank.
        Assert.False(CliArgumentsParser.Parse(new[] { "--install-batch" }).IsValid);
        Assert.False(CliArgumentsParser.Parse(new[] { "--install-batch=", "--auto" }).IsValid);
        Assert.False(CliArgumentsParser.Parse(new[] { "--install-batch=C:\\j.json", "--install-batch= " }).IsValid);

        // With no override, a Russian culture of any region gives Ru; an explicit override wins
        // over the culture.
        Assert.Equal(UiLanguage.Ru, UpdateManagerStrings.DetectDefaultLanguage(null, new System.Globalization.CultureInfo("ru-KZ")));
        Assert.Equal(UiLanguage.En, UpdateManagerStrings.DetectDefaultLanguage(UiLanguage.En, new System.Globalization.CultureInfo("ru-RU")));
    }

    /// <summary>
    /// Writes a small file naming the plugin and returns it as a 1.0.0 package for one year, with
    /// the upper-case hex digest that Convert.ToHexString yields.
    /// </summary>
    private static PreparedInstallPackage Package(string downloads, string plugin)
    {
        var dir = Directory.CreateDirectory(Path.Combine(downloads, plugin)).FullName;
        var msi = Path.Combine(dir, plugin + "-v1.0.0.msi");
        var bytes = Encoding.ASCII.GetBytes(plugin + " package");
        File.WriteAllBytes(msi, bytes);
        return new PreparedInstallPackage(plugin, "1.0.0", msi, Convert.ToHexString(SHA256.HashData(bytes)), new[] { "2025" });
    }

    private static InstallJob Job(params InstallJobItem[] items) => new() { Items = items };

    /// <summary>
    /// A null sha falls back to Sha; every default passes validation.
    /// </summary>
    private static InstallJobItem Item(string plugin = "Lormetra.WhyHidden", string version = "1.2.0", string? sha = null, string msi = Msi) => new()
    {
        PluginName = plugin,
        TargetVersion = version,
        ExpectedSha256 = sha ?? Sha,
        MsiPath = msi,
        TargetRevitYears = new[] { "2024" },
    };

    /// <summary>
    /// Serializing yields a quoted, backslash-escaped JSON string for interpolation into the raw
    /// literal.
    /// </summary>
    private static string JsonString(string value) => System.Text.Json.JsonSerializer.Serialize(value);

    /// <summary>
    /// Report adds directly on the calling thread, unlike Progress&lt;T&gt;, which posts to a
    /// synchronization context, so the list is complete and in order once ExecuteAsync returns.
    /// </summary>
    private sealed class Recorder : IProgress<BatchInstallProgress>
    {
        public List<BatchInstallProgress> Reports { get; } = new();

        public void Report(BatchInstallProgress value) => Reports.Add(value);
    }
}
