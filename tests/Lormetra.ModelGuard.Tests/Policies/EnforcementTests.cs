using App.Updates;
using Autodesk.Revit.DB;
using Enforcement;
using Lormetra.Licensing;
using Lormetra.ModelGuard.Core.Configuration;
using Lormetra.ModelGuard.Core.Diagnostics;
using RevitStandIn;

// Each host stand-in session becomes HostSession.Current, where external events are queued: the
// tests that start one run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lormetra.ModelGuard.Tests.Policies;

/// <summary>
/// The policy enforcement as Host joins it, on the host stand-in, and the rules it rests on. The
/// guard, the watchers and PolicyGuard name the policies, commands, log results and messages by
/// hidden texts (README), so enforcement stops at its first step here.
/// </summary>
public class EnforcementTests
{
    [Fact]
    public void Enforcement_stops_at_the_first_watchers_hidden_policy_id_and_the_change_stands()
    {
        using var sandbox = new Sandbox();
        sandbox.Configuration.Load();
        var user = new NamedUser(@"OFFICE\ann");
        var log = new CsvEventLogStore(sandbox.Configuration, sandbox);
        var session = new HostSession { Output = _ => { } };
        using var licensing = new LicenseManager("lormetra-modelguard-tests", "http://127.0.0.1:9");
        licensing.Initialize();
        // As AddInApplication.Start joins them: the guard hooks the host's events, then PolicyGuard
        // attaches the watchers in Host's order; the first one names its policy by a hidden text.
        var guard = new DocumentGuard(new JustificationPrompt(), log, user, new LocalizationManager());
        guard.Initialize(session.UIControlledApplication);
        PluginBase[] watchers = [new ImportInstanceWatcher(), new SharedParameterSync(), new InPlaceFamilyWatcher(), new DimensionTextService(),
            new DeletedElementWatcher(), new LinkedModelWatcher(), new ImportAddWarner(), new ModelGuardSettings()];
        var policies = new PolicyGuard(sandbox.Configuration, user, log, new JustificationPrompt(), watchers, guard, new LocalizationManager(), licensing);
        Assert.Throws<NullReferenceException>(policies.Initialize);

        // explode-cad is StrictBlock in the settings, but nothing was registered: the explode stays.
        var document = session.OpenModel(Model("""{"id": 30, "class": "ImportInstance", "name": "site.dwg"}""")).Document;
        Assert.True(session.Explode(document, new ElementId(30)));
        for (var i = 0; i < 3; i++) session.PumpIdle();
        Assert.Null(document.GetElement(new ElementId(30)));
        Assert.False(File.Exists(PathConstants.GetLogFilePath(sandbox.Share)));
    }

    /// <summary>A model file in the temp folder holding a plan view and the elements given.</summary>
    private static string Model(string elements)
    {
        var path = Path.Combine(Path.GetTempPath(), "modelguard-model-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(path, """{"elements": [{"id": 1, "class": "ViewPlan", "name": "Level 1"}, """ + elements + "]}");
        return path;
    }

    [Fact]
    public void Dimension_signatures_reset_only_the_overrides_changed_since()
    {
        var session = new HostSession { Output = _ => { } };
        var document = session.OpenModel(Model("""
            {"id": 20, "class": "Dimension", "category": "OST_Dimensions", "segments": [{}, {"valueOverride": " EQ "}]},
            {"id": 21, "class": "Dimension", "category": "OST_Dimensions"}
            """)).Document;
        var segmented = (Dimension)document.GetElement(new ElementId(20))!;
        var single = (Dimension)document.GetElement(new ElementId(21))!;
        var before = DimensionOverrides.GetSignature(segmented);
        Assert.Equal("\u001FEQ", before);
        Assert.Equal(string.Empty, DimensionOverrides.GetSignature(single));

        session.OverrideDimensionText(document, segmented.Id, "5000", 0);
        session.OverrideDimensionText(document, single.Id, "TYP");
        Assert.True(DimensionOverrides.IsSignatureChanged(segmented, before));
        Assert.True(DimensionOverrides.IsSignatureChanged(single, string.Empty));

        using (var transaction = new Transaction(document, "reset"))
        {
            transaction.Start();
            Assert.True(DimensionOverrides.ResetOverrides(segmented, before));
            Assert.True(DimensionOverrides.ResetOverrides(single, string.Empty));
            Assert.False(DimensionOverrides.ResetOverrides(segmented, before));
            transaction.Commit();
        }
        Assert.Equal([null, " EQ "], segmented.Segments.Select(s => s.ValueOverride));
        Assert.Null(single.ValueOverride);

        // Clearing an override is never a change to reset.
        session.OverrideDimensionText(document, segmented.Id, " ", 1);
        Assert.False(DimensionOverrides.IsSignatureChanged(segmented, before));
    }

    [Fact]
    public void Repeated_failures_are_logged_at_the_first_and_each_power_of_ten()
    {
        var throttle = new OccurrenceThrottle();
        var logged = Enumerable.Range(0, 1000).Select(_ => throttle.Register("DocumentGuard:OnIdling:1310")).Where(n => n > 0).ToList();
        Assert.Equal([1L, 10, 100, 1000], logged);
        Assert.Equal(1, throttle.Register("DocumentGuard:OnIdling:1345"));
    }
}
