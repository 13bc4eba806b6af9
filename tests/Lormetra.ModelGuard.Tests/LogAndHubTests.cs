/*
 * Exercises the CSV event log, the client state reader, the language manager and the policy state
 * model, each over a fresh Sandbox or a new instance. The log tests load the sandbox configuration
 * before building CsvEventLogStore, because the store finds its file under the configured share.
 * The clients test writes state files into the folder the configuration names. The language test
 * leaves a stored choice behind, so it sets English again at its end.
 */
using System.Text.Json;
using AccessPolicy;
using App.Updates;
using Enforcement;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Localization;
using Lormetra.ModelGuard.Core.Logging;

namespace Lormetra.ModelGuard.Tests;

public class LogAndHubTests
{
    [Fact]
    public void Log_rows_are_appended_to_the_shared_csv_and_read_back()
    {
        using var sandbox = new Sandbox();
        sandbox.Configuration.Load();
        var log = new CsvEventLogStore(sandbox.Configuration, sandbox);

        // The first row fills every column. The second leaves PolicyMode and Justification empty
        // and puts a comma, quotes, a newline and a leading '=' into Details to test quoting.
        log.Append(new EventLogEntry { UserName = @"OFFICE\ann", PolicyId = "explode-cad", PolicyMode = "Justify", Result = "Justified", Justification = "client asked, see mail", Details = "import 7" });
        log.Append(new EventLogEntry { UserName = @"OFFICE\bim.manager", PolicyId = "admin", Result = "ConfigurationSaved", Details = "=HYPERLINK(\"x\"), \"quoted\"\nsecond line" });

        var path = PathConstants.GetLogFilePath(sandbox.Share);
        var lines = File.ReadAllLines(path);
        // Row one must be the fixed header, with the columns in this order.
        Assert.Equal("Timestamp,UserName,MachineName,PolicyId,PolicyMode,Result,Justification,Details", lines[0]);
        // A first byte of 0xEF would mean a UTF-8 byte-order mark; the file must start directly
        // with the header text.
        Assert.NotEqual(0xEF, File.ReadAllBytes(path)[0]);
        // On disk the Details field is quoted, its inner quotes are doubled and an apostrophe goes
        // before the '='. Reading it back drops the apostrophe and returns the original text,
        // newline included.
        Assert.Contains("\"'=HYPERLINK(\"\"x\"\"), \"\"quoted\"\"", File.ReadAllText(path));

        // ReadRecent returns the rows oldest first.
        var entries = log.ReadRecent();
        Assert.Equal(["explode-cad", "admin"], entries.Select(e => e.PolicyId));
        Assert.Equal("client asked, see mail", entries[0].Justification);
        Assert.Equal("=HYPERLINK(\"x\"), \"quoted\"\nsecond line", entries[1].Details);
        // With a count of 1, only the newest row comes back, which is the second one appended.
        Assert.Equal("admin", Assert.Single(log.ReadRecent(1)).PolicyId);
    }

    [Fact]
    public void Without_a_configuration_the_log_is_off()
    {
        using var sandbox = new Sandbox();
        // Clearing the connection drops the saved settings path, so Load finds no configuration.
        // Append then writes nothing, and no log file is created.
        sandbox.Connection.Clear();
        sandbox.Configuration.Load();
        var log = new CsvEventLogStore(sandbox.Configuration, sandbox);

        log.Append(new EventLogEntry { PolicyId = "explode-cad" });

        Assert.Empty(log.ReadRecent());
        Assert.False(File.Exists(PathConstants.GetLogFilePath(sandbox.Share)));
    }

    [Fact]
    public void Clients_tab_reads_the_state_files_and_marks_idle_clients()
    {
        using var sandbox = new Sandbox();
        sandbox.Configuration.Load();
        var folder = sandbox.Configuration.GetClientsFolderPath();
        Directory.CreateDirectory(folder);
        // Client a was active now and b six minutes ago. Both files say Connected, yet b is
        // reported as Disconnected, so idleness is judged from lastActivityUtc. broken.json is not
        // valid JSON and yields no client, since only two states come back.
        File.WriteAllText(Path.Combine(folder, "a.json"), JsonSerializer.Serialize(new { clientId = "a", userName = "ann", connectionState = "Connected", lastActivityUtc = DateTime.UtcNow }));
        File.WriteAllText(Path.Combine(folder, "b.json"), JsonSerializer.Serialize(new { clientId = "b", userName = "bob", connectionState = "Connected", lastActivityUtc = DateTime.UtcNow.AddMinutes(-6) }));
        File.WriteAllText(Path.Combine(folder, "broken.json"), "{");

        var clients = new ClientStateReader(sandbox.Configuration, sandbox).GetActiveClients();

        Assert.Equal(["Connected", "Disconnected"], clients.OrderBy(c => c.ClientId).Select(c => c.ConnectionState));
    }

    [Fact]
    public void Language_choice_is_kept_and_texts_fall_back_to_english()
    {
        var localization = new LocalizationManager();
        localization.SetEnabled(false);
        var changes = 0;
        localization.AddStateChanged((_, _) => changes++);

        // Applying a different language raises StateChanged exactly once.
        localization.Apply(UiLanguage.Russian);

        Assert.Equal(1, changes);
        Assert.Equal(UiStringCatalog.Russian[UiStringKeys.Nav_Policies], localization.Localize(UiStringKeys.Nav_Policies));
        // An unknown key comes back as the key itself.
        Assert.Equal("no-such-key", localization.Localize("no-such-key"));
        // A new manager starts on Russian, so the choice made by Apply is stored outside the
        // instance and read back.
        var next = new LocalizationManager();
        next.SetEnabled(false);
        Assert.Equal(UiLanguage.Russian, next.Current);
        Assert.True(next.IsReady());
        // Setting English again keeps the stored choice from carrying into other tests.
        next.Apply(UiLanguage.English);
    }

    [Fact]
    public void State_model_tells_listeners_once_per_change()
    {
        var model = new PolicyStateModel();
        var changes = 0;
        model.AddStateChanged((_, _) => changes++);

        model.Apply(ConnectionSnapshot.From(new Lormetra.ModelGuard.Core.Services.ConfigurationLoadResult { State = ConnectionState.SafeMode, ErrorMessage = "ConfigErr_UnavailableNoCache" }));
        // The second Apply carries an equal snapshot and raises no event, so listeners hear only
        // real changes.
        model.Apply(ConnectionSnapshot.From(new Lormetra.ModelGuard.Core.Services.ConfigurationLoadResult { State = ConnectionState.SafeMode, ErrorMessage = "ConfigErr_UnavailableNoCache" }));

        Assert.Equal(1, changes);
        Assert.Equal(ConnectionState.SafeMode, model.GetState());
    }
}
