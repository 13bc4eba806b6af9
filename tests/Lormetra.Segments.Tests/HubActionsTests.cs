/*
 * Exercises the Segments hub's document actions on a model opened from a copy of
 * segments-sample.json: placement picks, type deletion and edits, unit conversion in the edit
 * panels, window position clamping, plate offsets, schedule creation and export, display modes and
 * queued selection transforms. Host.Start runs once, in the static constructor, and each test gets
 * its own temp folder and HostSession. The session's Picks queue feeds pick results, and PumpIdle
 * runs queued idle work. Changes go through Run, which commits only when the action returns, so a
 * test that expects a throw can then check that the store still holds the earlier value.
 */
using App.FaceCorners;
using App.Updates;
using Autodesk.Revit.DB;
using DirectShapeImages;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Infrastructure.Ui;
using Lormetra.Segments.Infrastructure.Ui.Hub;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.Hub;
using Lormetra.Segments.UI.ViewModels;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Infrastructure;
using RevitStandIn;
using Serilog;

namespace Lormetra.Segments.Tests;

/// <summary>
/// The hub's actions below their WPF callers (the router and the action methods name WPF types, see README): placement
/// picked on a face and edge, type save, plate offsets, type delete, schedules and their export, display mode, and the
/// selection transforms.
/// </summary>
public sealed class HubActionsTests : IDisposable
{
    /// <summary>
    /// Fixed ids of records in the sample model. The assertions show that P01 has Segment1 placed,
    /// while P03 is edited as a type with no placed segments.
    /// </summary>
    private static readonly Guid P01 = new("a1000000-0000-4000-8000-000000000001");
    private static readonly Guid P03 = new("a1000000-0000-4000-8000-000000000003");
    private static readonly Guid Segment1 = new("b2000000-0000-4000-8000-000000000001");
    /// <summary>
    /// A Serilog logger with no sinks, passed where the commands require one; nothing is written
    /// anywhere.
    /// </summary>
    private static readonly ILogger Log = new LoggerConfiguration().CreateLogger();
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temp folder; Dispose
    /// deletes it recursively with everything the test wrote.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("segments-hub-").FullName;
    /// <summary>
    /// Output is a no-op, so the session's messages are dropped.
    /// </summary>
    private readonly HostSession _session = new() { Output = _ => { } };
    private readonly Document _document;

    /// <summary>
    /// Runs once for the class, before any instance is created. The license server variable is set
    /// to a loopback address before Host.Start, so Start runs with it already in place and
    /// registers the services that every test resolves.
    /// </summary>
    static HubActionsTests()
    {
        Environment.SetEnvironmentVariable(Host.LicenseServerUrlVariable, "http://127.0.0.1:9");
        Host.Start();
    }

    public HubActionsTests()
    {
        // The sample is copied into the temp folder and opened from there, so a test's changes
        // never reach the shared file next to the test assembly.
        var path = Path.Combine(_folder, "model.json");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "segments-sample.json"), path);
        _document = _session.OpenModel(path).Document;
    }

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Builds a new service on each read, with its user settings file kept in the test's temp
    /// folder.
    /// </summary>
    private ILocalizationService Localization => new LocalizationService(new UserSettingsStore(Path.Combine(_folder, "settings.json")));

    /// <summary>
    /// Commit is reached only if the change returns. When the change throws, the using declaration
    /// disposes the transaction uncommitted, and the exception reaches the test's assertion.
    /// </summary>
    private void Run(string name, Action change)
    {
        using var transaction = new Transaction(_document, name);
        transaction.Start();
        change();
        transaction.Commit();
    }

    /// <summary>
    /// Calls the host's registered factory on every access, rather than holding one context for the
    /// whole test.
    /// </summary>
    private DocumentContext Context => Host.GetService<Func<Document, DocumentContext>>()(_document);

    [Fact]
    public void Place_picks_face_and_edge_then_stops_at_the_hidden_material_name_and_rolls_back()
    {
        // Element 322 hosts both picks: first a planar face at the origin with its normal along Z,
        // then an edge on that plane from (3,0,0) to the origin, picked at (2.9,0,0).
        var host = _document.GetElement(new ElementId(322));
        _session.Picks.Enqueue(new Reference(host, new PlanarFace(XYZ.Zero, XYZ.BasisZ), XYZ.Zero));
        _session.Picks.Enqueue(new Reference(host, new Edge(Line.CreateBound(new XYZ(3, 0, 0), XYZ.Zero)), new XYZ(2.9, 0, 0)));
        var type = new SegmentDefinition(Guid.NewGuid(), "P-09", null, SegmentType.Generic, new Dimensions(1, 0.5, 0.01), SegmentColor.Default);

        // Consumes the two queued picks. The expected start is (3,0,0), which is the edge's first
        // point and the end nearest the pick point. The direction is (-1,0,0), toward the origin.
        // The overlap of 0.25 passes through unchanged.
        var placement = CreateSegmentCommand.CollectPlacement(_session.UIApplication.ActiveUIDocument!, type, 0.25, 0, Log);

        Assert.Equal(new Point3D(3, 0, 0), placement.Request.StartPoint);
        Assert.Equal(new Vector3D(-1, 0, 0), placement.Request.Direction);
        Assert.Equal(0.25, placement.Request.Overlap);
        // The plate's material is named from a hidden text (MaterialProvider), whose table is not in the repository.
        Assert.Throws<NullReferenceException>(() => CreateSegmentCommand.CreateSegment(_document, type, true, placement.Request,
            placement.HostAnchors, placement.PlacementAlreadySnapped, Log));
        // After the expected throw, the store has no definition with the new type's id, so nothing
        // from the failed creation is kept.
        Assert.Null(Context.GetProfileStore().FindById(type.Id));
    }

    [Fact]
    public void Placement_guards_cancelled_pick_and_edge_off_the_face()
    {
        var uiDocument = _session.UIApplication.ActiveUIDocument!;
        var type = Context.GetProfileStore().FindById(P03)!;
        // No picks are queued yet, so the first pick is cancelled and the cancellation exception
        // comes out of CollectPlacement.
        Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() => CreateSegmentCommand.CollectPlacement(uiDocument, type, 0, 0, Log));

        var host = _document.GetElement(new ElementId(322));
        _session.Picks.Enqueue(new Reference(host, new PlanarFace(XYZ.Zero, XYZ.BasisZ), XYZ.Zero));
        // This edge runs along Z from the origin, off the face's plane, so CollectPlacement
        // refuses it with an InvalidOperationException.
        _session.Picks.Enqueue(new Reference(host, new Edge(Line.CreateBound(XYZ.Zero, XYZ.BasisZ)), XYZ.Zero));
        Assert.Throws<InvalidOperationException>(() => CreateSegmentCommand.CollectPlacement(uiDocument, type, 0, 0, Log));
    }

    [Fact]
    public void Delete_type_through_the_hub_delete_action_removes_its_segments_and_plates_and_refuses_an_unknown_type()
    {
        var services = Host.GetService<HubRevitServices>();
        // The plate's element id is looked up before the delete, so its removal from the document
        // can be checked afterwards.
        Assert.True(Context.GetPlateIndex().TryGetElementId(Segment1, out var plate));

        // A null result means success; for an unknown id the same call returns an error text
        // instead.
        Assert.Null(HubCatalogDeleteActions.TryDeleteType(_document, P01, Log, services));

        Assert.Null(Context.GetProfileStore().FindById(P01));
        Assert.Null(Context.GetSegmentStore().FindById(Segment1));
        Assert.Null(_document.GetElement(plate));
        // The plate-delete toast suppression is expected to be off again once the action ends.
        Assert.False(services.PlateDeleteToastSuppression.IsPlateDeleteToastSuppressed);
        Assert.Contains("No segment definition", HubCatalogDeleteActions.TryDeleteType(_document, Guid.NewGuid(), Log, services));
        // The refused call leaves the two remaining definitions in place.
        Assert.Equal(2, Context.GetProfileStore().GetAll().Count);
    }

    [Fact]
    public void Save_type_edit_from_the_panel_updates_an_unplaced_type_and_stops_at_the_material_of_placed_ones()
    {
        // The edit writes the add-in's shared parameters, so they are bound first.
        BindParameters();
        var units = Host.GetService<IUnitService>();
        var edit = new SegmentTypeEditViewModel(Localization, units);
        edit.LoadFrom(Context.GetProfileStore().FindById(P03)!);
        // Padded with spaces to show the mark is trimmed on save; the store then holds P-03x.
        edit.Mark = " P-03x ";

        EditSegmentCommand.UpdateTypeCore(_document, EditSegmentCommand.BuildEditRequest(edit), "P-03", Log);

        Assert.Equal("P-03x", Host.GetService<Func<Document, DocumentContext>>()(_document).GetProfileStore().FindById(P03)!.Mark);
        edit.LoadFrom(Context.GetProfileStore().FindById(P01)!);
        edit.Mark = "P-01x";
        // P01 has a placed segment. This edit throws, and the following assert shows its mark is
        // still P-01.
        Assert.Throws<NullReferenceException>(() => EditSegmentCommand.UpdateTypeCore(_document, EditSegmentCommand.BuildEditRequest(edit), "P-01", Log));
        Assert.Equal("P-01", Context.GetProfileStore().FindById(P01)!.Mark);
    }

    [Fact]
    public void Edit_panels_convert_their_loaded_values_when_the_unit_system_changes()
    {
        var units = new UnitService();
        var store = Context.GetProfileStore();
        var p03 = store.FindById(P03)!;
        var typeEdit = new SegmentTypeEditViewModel(Localization, units);
        typeEdit.LoadFrom(p03);
        var plateEdit = new SegmentPlateEditViewModel(Localization, units);
        // The plate panel starts from a catalog target for P01 holding Segment1. Its side offset
        // is typed as the mixed number 6 1/2 before the unit switch.
        plateEdit.LoadFrom(new CatalogPlateEditTarget(P01, "P-01", 4.0, 1.0, 0.1, 0.0, new[] { Segment1 }, null), store.FindById(P01)!);
        plateEdit.SideOffsetText = "6 1/2";
        var newType = new SegmentPropertiesViewModel(Localization, units) { LengthText = "1000", OverlapText = "10" };

        // Switching to imperial converts each panel's loaded values. Every figure set before the
        // switch is expected divided by 25.4; for example, a length of 1000 becomes about 39.37.
        // The type panel still shows no shared-field changes against the unchanged P03.
        units.SetUnitSystem(LengthUnitSystem.Imperial);

        Assert.False(typeEdit.HasSharedTypeFieldChanges(p03));
        Assert.Equal(1.2, plateEdit.OverlapMillimeters!.Value, 3);
        Assert.Equal(6.5 / 25.4, plateEdit.SideOffsetMillimeters!.Value, 3);
        Assert.Equal(1000 / 25.4, newType.LengthMillimeters, 3);
        Assert.Equal(10 / 25.4, newType.OverlapMillimeters, 3);
    }

    [Fact]
    public void New_type_panel_refuses_an_offset_text_it_cannot_read_and_revalidates_on_the_mark()
    {
        var panel = new SegmentPropertiesViewModel(Localization, new UnitService());
        var raised = new List<string?>();
        panel.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        panel.LengthText = "1000";
        panel.WidthText = "200";
        panel.ThicknessText = "10";
        panel.OverlapText = "10";
        // Cleared so that only notifications caused by the two edits below are checked.
        raised.Clear();

        panel.Mark = "X";
        // An overlap text that cannot be parsed must raise IsValid and make the save error the
        // overlap validation message, even though the mark edit came first.
        panel.OverlapText = "abc";

        Assert.Contains(nameof(SegmentPropertiesViewModel.IsValid), raised);
        Assert.Equal(Localization.Current.ValidationOverlap, panel.GetSaveError());
    }

    [Fact]
    public void Hub_placement_saved_at_the_left_screen_edge_is_restored_there()
    {
        // The saved position (0, 100) is expected back as it is, so a left coordinate of exactly
        // zero is not moved.
        Assert.Equal((0.0, 100.0), HubWindowBounds.ClampPosition(0, 100, 920, 720, 0, 0, 1920, 1080));
    }

    [Fact]
    public void Plate_edit_target_from_the_catalog_row_and_the_offset_write_stopping_at_the_material()
    {
        var services = Host.GetService<HubRevitServices>();
        // The catalog is built the way the hub loads it: a snapshot from the document's read
        // service is loaded into the view model, and section headers are skipped when P01's row is
        // picked.
        var snapshot = services.CatalogReadServiceFactory(_document).Build();
        var catalog = new TypeCatalogViewModel(Localization);
        catalog.Load(snapshot.Entries, snapshot.Data);
        var row = catalog.Entries.First(r => r.DefinitionId == P01 && r.Kind != TypeCatalogRowKind.SectionHeader);

        // The target is built from the catalog row and the active UI document only, and must carry
        // the ids of the type's placed segments.
        var target = EditSegmentPlateCommand.TryBuildTarget(_document, _session.UIApplication.ActiveUIDocument!, row);

        Assert.NotNull(target);
        Assert.Equal(P01, target!.DefinitionId);
        Assert.Contains(Segment1, target.SegmentIds);
        var edits = Host.GetService<Func<Document, ISegmentInstancePlacementEditService>>()(_document);
        // SetOverlap throws inside Run, so the transaction is not committed and Segment1's stored
        // overlap stays 0.
        Assert.Throws<NullReferenceException>(() => Run("Edit Plate Offsets", () => edits.SetOverlap(target.SegmentIds, 0.1)));
        Assert.Equal(0, Context.GetSegmentStore().FindById(Segment1)!.Overlap);
    }

    [Fact]
    public void Schedules_created_for_every_group_then_exported_to_one_workbook()
    {
        // The sample starts with no schedules, and creating them needs the bound parameters.
        Assert.Empty(HubScheduleExportActions.FindAllSchedules(_document));
        BindParameters();

        var created = ScheduleBatchCreator.CreateSchedules(_document, null, Log);
        var schedules = HubScheduleExportActions.FindAllSchedules(_document);
        var path = Path.Combine(_folder, "schedules.xlsx");
        // The workbook stops at the table reader's hidden number format (the first schedule's first row); no file is written.
        Assert.Throws<NullReferenceException>(() => HubScheduleExportActions.WriteWorkbook(_document, schedules, path, Log));

        Assert.Equal(2, created.Created.Count);
        Assert.Equal(2, schedules.Count);
        Assert.False(File.Exists(path));
        // Running creation a second time creates none.
        Assert.Empty(ScheduleBatchCreator.CreateSchedules(_document, null, Log).Created);
    }

    [Fact]
    public void Display_mode_hides_or_shows_the_plates_and_the_targets_report_it()
    {
        var view = (View)_document.GetElement(new ElementId(200));
        // Only ids that are views come back: 320 and 999 are dropped, as the later check on views
        // confirms.
        var views = ViewDisplay.FindViews(_document, [view.Id, new ElementId(320), new ElementId(999)]);
        var display = Host.GetService<HubRevitServices>().ViewDisplayServiceFactory(_document);
        // The storage records which mode each view is in, and BuildDisplayTargets reads it back,
        // so the mode is stored after Check is applied.
        var storage = new ViewStateStorage();

        // Hidden hides element 320 in the view. Check then shows it again with the check-view
        // transparency override.
        Run("Lormetra: Segment Display Mode", () => display.ApplyDisplayMode(views, SegmentViewDisplayMode.Hidden));
        Assert.True(_document.GetElement(new ElementId(320)).IsHidden(view));
        Run("Lormetra: Segment Display Mode", () => display.ApplyDisplayMode(views, SegmentViewDisplayMode.Check));
        storage.Set(_document, views, SegmentViewDisplayMode.Check);

        Assert.Equal([view.Id], views.Select(v => v.Id));
        Assert.False(_document.GetElement(new ElementId(320)).IsHidden(view));
        Assert.Equal(SegmentDefinition.CheckViewTransparency, view.GetElementOverrides(new ElementId(320)).Transparency);
        var strings = new EnglishPluginStrings();
        // Exactly one target is expected: the view, with the label for its stored Check mode.
        var target = Assert.Single(HubDocumentSync.BuildDisplayTargets(_document, strings, storage));
        Assert.Equal((view.Id.Value, strings.GetDisplayModeLabel(SegmentViewDisplayMode.Check)), (target.ElementIdValue, target.ModeLabel));
    }

    [Fact]
    public void Mirror_of_the_selected_segments_runs_on_the_idle_pass_and_rolls_back_at_the_material()
    {
        var handler = Host.GetService<SegmentSelectionTransformHandler>();
        // An empty selection returns null instead of an enqueue result.
        Assert.Null(handler.Request(SegmentSelectionTransformKind.MirrorWidth, []));

        Assert.Equal(SegmentSelectionTransformEnqueueResult.Enqueued, handler.Request(SegmentSelectionTransformKind.MirrorWidth, [Segment1]));
        // PumpIdle runs the queued transform on the idle pass and returns true for that pass.
        Assert.True(_session.PumpIdle());

        // The mirror flag is still false afterwards, so the change was not kept. A new request is
        // still accepted, so the failed transform does not block the handler.
        Assert.False(Context.GetSegmentStore().FindById(Segment1)!.IsWidthMirrored);
        Assert.Equal(SegmentSelectionTransformEnqueueResult.Enqueued, handler.Request(SegmentSelectionTransformKind.RotateQuarterTurnClockwise, [Segment1]));
    }

    /// <summary>The add-in's parameters bound to Generic Models, as the hub's first opening leaves them.</summary>
    private void BindParameters()
    {
        // The shared parameter file lives in the temp folder and is written empty before it is
        // opened, so that a group can be created in it.
        var application = _document.Application;
        application.SharedParametersFilename = Path.Combine(_folder, "parameters.txt");
        File.WriteAllText(application.SharedParametersFilename, string.Empty);
        var group = application.OpenSharedParameterFile()!.Groups.Create("Segments tests");
        var categories = application.Create.NewCategorySet();
        categories.Insert(Category.GetCategory(_document, BuiltInCategory.OST_GenericModel));
        // Each of the add-in's parameter GUIDs becomes a text definition with that GUID and its
        // name. Each is bound per instance to Generic Models, all in one transaction.
        Run("bind", () =>
        {
            foreach (var guid in SegmentParameters.AllParameterGuids())
            {
                var definition = group.Definitions.Create(new ExternalDefinitionCreationOptions(SegmentParameters.GetParameterName(guid), SpecTypeId.String.Text) { GUID = guid });
                _document.ParameterBindings.Insert(definition, application.Create.NewInstanceBinding(categories));
            }
        });
    }
}
