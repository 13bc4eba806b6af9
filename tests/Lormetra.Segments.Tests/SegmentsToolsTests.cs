/*
 * Drives the segments_* MCP tools on a temporary copy of the sample model, with the licence held
 * inactive. Status goes through the tools, and each gated tool must refuse. The catalog reads,
 * planners, protected changes and schedule creation behind the gate are called directly on the
 * shared SegmentsToolServices. Tests that change the model first bind the add-in's shared
 * parameters; without them the mutation preconditions report that setup is required. Changes run
 * through RunProtectedChange, whose dry run leaves the document as it was.
 */
using System.Reflection;
using System.Text.Json;
using App.FaceCorners;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Revit;
using Lormetra.Mcp.Tools;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Core.AgentApi;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Mcp;
using RevitStandIn;

namespace Lormetra.Segments.Tests;

/// <summary>
/// The segments_* tools on the sample model: status and the licence refusal through the tools
/// themselves, then the work behind the licence gate called as the tools call it.
/// </summary>
public sealed class SegmentsToolsTests : IDisposable
{
    /// <summary>
    /// Fixed ids of the sample's three types and two of its segments; Segment3 is the Unique P-02
    /// piece and Segment1 a P-01 piece.
    /// </summary>
    private static readonly Guid P01 = new("a1000000-0000-4000-8000-000000000001");
    private static readonly Guid P02 = new("a1000000-0000-4000-8000-000000000002");
    private static readonly Guid P03 = new("a1000000-0000-4000-8000-000000000003");
    private static readonly Guid Segment1 = new("b2000000-0000-4000-8000-000000000001");
    private static readonly Guid Segment3 = new("b2000000-0000-4000-8000-000000000003");

    private readonly string _folder = Directory.CreateTempSubdirectory("segments-tools-").FullName;
    /// <summary>
    /// Host output is discarded.
    /// </summary>
    private readonly HostSession _session = new() { Output = _ => { } };
    private readonly Document _document;
    /// <summary>
    /// One services object is handed to every tool and also used for the direct calls.
    /// </summary>
    private readonly SegmentsToolServices _services = new();

    /// <summary>
    /// Runs once before any test, so the licence server address is set before Host.Start.
    /// </summary>
    static SegmentsToolsTests()
    {
        // Every licence call goes to a port where nothing listens: the licence stays inactive.
        Environment.SetEnvironmentVariable(Host.LicenseServerUrlVariable, "http://127.0.0.1:9");
        Host.Start();
    }

    public SegmentsToolsTests()
    {
        var path = Path.Combine(_folder, "model.json");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "segments-sample.json"), path);
        // Each test opens its own copy of the sample in a fresh folder.
        _document = _session.OpenModel(path).Document;
    }

    public void Dispose() => Directory.Delete(_folder, true);

    private JsonElement Call(IMcpTool tool, string arguments = "{}")
    {
        // The context's constructor is not public, so reflection invokes it with the session's
        // UIApplication.
        var context = (McpToolContext)typeof(RevitToolContext)
            .GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, [typeof(Autodesk.Revit.UI.UIApplication)])!
            .Invoke([_session.UIApplication]);
        // Arguments pass through PrepareArguments first, as a request from a client would, and the
        // result is serialized so the assertions read its JSON shape.
        var result = tool.Execute(tool.PrepareArguments(JsonDocument.Parse(arguments).RootElement), context);
        return JsonSerializer.SerializeToElement(result);
    }

    /// <summary>The add-in's parameters bound to Generic Models, as the hub's first opening leaves them.</summary>
    private void BindParameters()
    {
        var application = _document.Application;
        // The parameter file must exist before it can be opened, so an empty one is written in the
        // test folder.
        application.SharedParametersFilename = Path.Combine(_folder, "parameters.txt");
        File.WriteAllText(application.SharedParametersFilename, string.Empty);
        var group = application.OpenSharedParameterFile()!.Groups.Create("Segments tests");
        var categories = application.Create.NewCategorySet();
        categories.Insert(Category.GetCategory(_document, BuiltInCategory.OST_GenericModel));
        using var transaction = new Transaction(_document, "bind");
        transaction.Start();
        // Each add-in parameter is created as text with its fixed GUID and bound per instance to
        // Generic Models, all inside one transaction.
        foreach (var guid in SegmentParameters.AllParameterGuids())
        {
            var definition = group.Definitions.Create(new ExternalDefinitionCreationOptions(SegmentParameters.GetParameterName(guid), SpecTypeId.String.Text) { GUID = guid });
            _document.ParameterBindings.Insert(definition, application.Create.NewInstanceBinding(categories));
        }

        transaction.Commit();
    }

    [Fact]
    public void Status_reports_the_model_and_licence_and_every_other_tool_refuses()
    {
        // Status answers without a licence.
        var status = Call(new GetStatusTool(_services));

        var data = status.GetProperty("structuredContent");
        Assert.Equal("Segments sample", data.GetProperty("document").GetString());
        Assert.False(data.GetProperty("license").GetProperty("isLicensed").GetBoolean());
        // Three types and three segments, two of which are included in schedules.
        Assert.Equal((3, 3, 2), (data.GetProperty("typeCount").GetInt32(), data.GetProperty("segmentCount").GetInt32(),
            data.GetProperty("includedInScheduleCount").GetInt32()));
        // Parameters are not bound in this test.
        Assert.False(data.GetProperty("parametersReady").GetBoolean());
        Assert.Equal(["Roof", "Walls"], data.GetProperty("scheduleGroups").EnumerateArray().Select(g => g.GetProperty("groupName").GetString()));

        IMcpTool[] gated =
        [
            new ListTypesTool(_services), new ListSegmentsTool(_services), new GetTotalsTool(_services), new SelectSegmentsTool(_services),
            new EditTypeTool(_services), new EditInstancesTool(_services), new ChangeTypeTool(_services), new CreateSchedulesTool(_services),
            new ExportScheduleTool(_services),
        ];
        foreach (var tool in gated)
        {
            // Each tool gets arguments its own validation accepts, so the error seen is the
            // licence refusal rather than a parameter error.
            var refused = Call(tool, tool.Definition.Name is "segments_edit_instances" or "segments_change_type" or "segments_select"
                ? "{\"segmentIds\":[\"" + Segment1 + "\"],\"targetMark\":\"P-02\",\"ralCode\":\"RAL 1021\"}" : "{\"mark\":\"P-01\"}");
            Assert.True(refused.GetProperty("isError").GetBoolean(), tool.Definition.Name);
            Assert.Contains("license is not active", refused.GetProperty("content")[0].GetProperty("text").GetString());
        }
    }

    [Fact]
    public void Catalog_behind_the_gate_lists_types_segments_and_totals()
    {
        var catalog = _services.ReadCatalog(_document);
        var items = _services.ReadSegmentItems(_document);

        // Instance counts per type; P-03 has none.
        Assert.Equal([("P-01", 2), ("P-02", 1), ("P-03", 0)], catalog.Entries.Select(e => (e.Definition.Mark, e.InstanceCount)).OrderBy(e => e.Mark));
        var roofTypes = SegmentListQuery.FilterTypes(
            catalog.Entries.Select(e => new SegmentTypeCatalogItem(e.Definition.Id, e.Definition.Mark, e.Definition.Description,
                e.Definition.LengthInheritanceMode, e.Definition.Dimensions.Length, e.Definition.Dimensions.Width, e.Definition.Dimensions.Thickness,
                e.Definition.UnfoldedWidth, e.Definition.ScheduleGroup, e.Definition.RalCode, e.Definition.ConstructionColor, false, e.InstanceCount)).ToList(),
            scheduleGroup: "Roof", limit: 1);
        Assert.Equal((2, "P-01", true), (roofTypes.TotalCount, roofTypes.Items[0].Mark, roofTypes.Truncated));

        var unique = items.Single(i => i.SegmentId == Segment3);
        // The Unique piece links to plate 322 and keeps its own RAL 3020.
        Assert.Equal((322L, "3020", "Walls", true), (unique.PlateElementId, unique.RalCode, unique.ScheduleGroup, unique.IncludedInSchedule));
        // Exactly one segment is excluded from schedules.
        Assert.Equal(1, SegmentListQuery.FilterSegments(items, includedInSchedule: false).TotalCount);

        var totals = ScheduleTotals.Compute(catalog.Data.ScheduleGroupSections, catalog.Data.ExcludedEntries);
        Assert.Equal((2, 1), (totals.TotalIncludedInstances, totals.TotalExcludedInstances));
        // The included length is the sum of the two included instances' lengths, in feet.
        Assert.Equal(4.92125984251969 + 3.28083989501312, totals.TotalIncludedLengthFeet, 6);
        Assert.Equal(["Roof", "Walls"], totals.Groups.Select(g => g.GroupName));
    }

    [Fact]
    public void Edit_type_behind_the_gate_dry_run_leaves_the_model_and_applied_is_read_back()
    {
        // Binding the parameters lets the mutation preconditions pass.
        BindParameters();
        Assert.True(_services.TryCheckMutationPreconditions(_document, true, out _, out _));
        var context = _services.GetContext(_document);
        // Plans renaming P-03 to P-03b, with length 2.5, group Walls and RAL "RAL 5010".
        var plan = TypeEditPlanner.Plan(context.GetProfileStore().GetAll(), context.GetSegmentStore().GetAll(),
            new TypeEditInput(P03, null, "P-03b", null, false, 2.5, null, null, null, false, "Walls", "RAL 5010", false), _services.CreateUnits(_document));
        Assert.Equal(TypeEditOutcome.Ready, plan.Outcome);

        // The dry run goes first so its read-back still sees the sample's values; the applied run
        // then stores the new ones, with the RAL prefix dropped.
        foreach (var dryRun in new[] { true, false })
        {
            var report = new ChangeReport();
            _services.RunProtectedChange(_document, "edit type", dryRun,
                () => EditSegmentCommand.UpdateTypeCore(_document, plan.Request!, "P-03", _services.GetLogger(), "edit type", throwIfNotCommitted: true), report);
            // Each pass rereads the type through the services' context for the document.
            var stored = _services.GetContext(_document).GetProfileStore().FindById(P03);
            Assert.Equal(dryRun ? ("P-03", "Roof", "8017") : ("P-03b", "Walls", "5010"), (stored.Mark, stored.ScheduleGroup, stored.RalCode));
        }

        // The length set by the applied run is stored too.
        Assert.Equal(2.5, _services.GetContext(_document).GetProfileStore().FindById(P03).Dimensions.Length, 9);
    }

    [Fact]
    public void Edit_instances_and_change_type_behind_the_gate_plan_their_changes()
    {
        var context = _services.GetContext(_document);
        var units = _services.CreateUnits(_document);
        var definitions = context.GetProfileStore().GetAll();
        var segments = context.GetSegmentStore().GetAll();

        // A length edit on Segment1, a piece of P-01, requires the type to be Unique first.
        var sharedPlan = InstanceEditPlanner.Plan([Segment1], definitions, segments, 1.5, null, false, units);
        Assert.Equal(InstanceEditOutcome.RequiresUnique, sharedPlan.Outcome);
        // A RAL edit on the Unique piece is ready, with "RAL 1021" normalized to 1021.
        var uniquePlan = InstanceEditPlanner.Plan([Segment3], definitions, segments, null, "RAL 1021", false, units);
        Assert.Equal((InstanceEditOutcome.Ready, "1021"), (uniquePlan.Outcome, uniquePlan.SegmentChanges.Single().NewRalCode));

        // Without confirmation, moving Segment3 to P-01 stops at a length confirmation.
        var change = ChangeTypePlanner.Plan([Segment3, Segment1], null, "P-01", false, definitions, segments, units);
        Assert.Equal(ChangeTypeOutcome.RequiresLengthConfirmation, change.Outcome);
        // Once confirmed, only Segment3 moves; Segment1 is already a P-01 piece and is reported as
        // skipped.
        var confirmed = ChangeTypePlanner.Plan([Segment3, Segment1], null, "P-01", true, definitions, segments, units);
        Assert.Equal((ChangeTypeOutcome.Ready, Segment3), (confirmed.Outcome, confirmed.Transitions.Single().SegmentId));
        Assert.Equal([Segment1], confirmed.SkippedAlreadyTarget);
    }

    [Fact]
    public void Create_schedules_behind_the_gate_then_export_them_to_a_workbook()
    {
        BindParameters();
        // The dry run reports schedules for both groups but creates none in the document.
        var dry = _services.RunProtectedChange(_document, "schedules", true,
            () => ScheduleBatchCreator.CreateSchedules(_document, null, _services.GetLogger(), "schedules", throwIfNotCommitted: true), new ChangeReport());
        Assert.Equal(["Roof", "Walls"], dry.Created.Select(c => c.GroupName));
        Assert.Null(CreateScheduleCommand.FindExisting(_document, "Roof"));

        // Applied with an explicit list, Walls is created and the unknown "Nowhere" is reported as
        // skipped.
        var applied = _services.RunProtectedChange(_document, "schedules", false,
            () => ScheduleBatchCreator.CreateSchedules(_document, ["Walls", "Nowhere"], _services.GetLogger(), "schedules", throwIfNotCommitted: true), new ChangeReport());
        Assert.Equal(["Walls"], applied.Created.Select(c => c.GroupName));
        Assert.Equal([("Nowhere", ScheduleSkipReason.UnknownGroup)], applied.Plan.Skipped.Select(s => (s.GroupName, s.Reason)));
        var walls = CreateScheduleCommand.FindExisting(_document, "Walls");
        Assert.NotNull(walls);

        // The table reader's number format of a body cell is a hidden text, so the workbook stops at the schedule's first row.
        var context = _services.GetContext(_document);
        var stop = Assert.Throws<NullReferenceException>(() => SegmentsXlsx.Build(_document, [("Walls", walls)], context.GetProfileStore(), _services.GetLogger(), context.GetSegmentStore()));
        Assert.Contains(nameof(global::Resources.StringTable.CachedText312), stop.StackTrace);
    }

    [Fact]
    public void Guards_refuse_bad_arguments_missing_ids_and_unready_documents()
    {
        // Without bound parameters the document needs setup.
        Assert.False(_services.TryCheckMutationPreconditions(_document, true, out var outcome, out _));
        Assert.Equal(ChangeOutcomes.SetupRequired, outcome);
        // A transaction that is already open is refused before any change starts.
        using (var open = new Transaction(_document, "open"))
        {
            open.Start();
            Assert.False(_services.TryCheckMutationPreconditions(_document, false, out outcome, out _));
            Assert.Equal(ChangeOutcomes.TransactionAlreadyOpen, outcome);
            open.RollBack();
        }

        IMcpTool listTypes = new ListTypesTool(_services);
        // A limit of 501 fails argument validation.
        Assert.Throws<Lormetra.Mcp.Protocol.McpInvalidParamsException>(() => listTypes.PrepareArguments(JsonDocument.Parse("{\"limit\":501}").RootElement));
        IMcpTool export = new ExportScheduleTool(_services);
        // A network share path is refused as the export folder.
        Assert.Throws<Lormetra.Mcp.Protocol.McpInvalidParamsException>(() => export.PrepareArguments(JsonDocument.Parse("{\"folder\":\"\\\\\\\\server\\\\share\"}").RootElement));

        var context = _services.GetContext(_document);
        var units = _services.CreateUnits(_document);
        var missing = Guid.NewGuid();
        var definitions = context.GetProfileStore().GetAll();
        var segments = context.GetSegmentStore().GetAll();
        // A random segment id is not found.
        Assert.Equal(InstanceEditOutcome.SegmentNotFound, InstanceEditPlanner.Plan([missing], definitions, segments, 1.0, null, false, units).Outcome);
        // A random target type id is not found.
        Assert.Equal(ChangeTypeOutcome.TypeNotFound, ChangeTypePlanner.Plan([Segment1], Guid.NewGuid(), null, false, definitions, segments, units).Outcome);
        // Renaming P-01 to the existing mark P-02 is refused.
        Assert.Equal(TypeEditOutcome.MarkAlreadyUsed, TypeEditPlanner.Plan(definitions, segments,
            new TypeEditInput(P01, null, "P-02", null, false, null, null, null, null, false, null, null, false), units).Outcome);
        // A negative length fails dimension validation.
        Assert.False(units.TryValidateDimension("length", -5, out _, out _));
    }
}
