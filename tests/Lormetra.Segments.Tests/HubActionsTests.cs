using Autodesk.Revit.DB;
using Lormetra.Segments.Commands;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Infrastructure;
using RevitStandIn;
using Serilog;

namespace Lormetra.Segments.Tests;

/// <summary>The hub's actions below their WPF callers: placement picked on a face and edge, and the type delete.</summary>
public sealed class HubActionsTests : IDisposable
{
    private static readonly Guid P03 = new("a1000000-0000-4000-8000-000000000003");
    private static readonly ILogger Log = new LoggerConfiguration().CreateLogger();
    private readonly string _folder = Directory.CreateTempSubdirectory("segments-hub-").FullName;
    private readonly HostSession _session = new() { Output = _ => { } };
    private readonly Document _document;

    static HubActionsTests()
    {
        Environment.SetEnvironmentVariable(Host.LicenseServerUrlVariable, "http://127.0.0.1:9");
        Host.Start();
    }

    public HubActionsTests()
    {
        var path = Path.Combine(_folder, "model.json");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "segments-sample.json"), path);
        _document = _session.OpenModel(path).Document;
    }

    public void Dispose() => Directory.Delete(_folder, true);

    private DocumentContext Context => Host.GetService<Func<Document, DocumentContext>>()(_document);

    [Fact]
    public void Place_picks_face_and_edge_then_stops_at_the_hidden_material_name_and_rolls_back()
    {
        var host = _document.GetElement(new ElementId(322));
        _session.Picks.Enqueue(new Reference(host, new PlanarFace(XYZ.Zero, XYZ.BasisZ), XYZ.Zero));
        _session.Picks.Enqueue(new Reference(host, new Edge(Line.CreateBound(new XYZ(3, 0, 0), XYZ.Zero)), new XYZ(2.9, 0, 0)));
        var type = new SegmentDefinition(Guid.NewGuid(), "P-09", null, SegmentType.Generic, new Dimensions(1, 0.5, 0.01), SegmentColor.Default);

        var placement = CreateSegmentCommand.CollectPlacement(_session.UIApplication.ActiveUIDocument!, type, 0.25, 0, Log);

        Assert.Equal(new Point3D(3, 0, 0), placement.Request.StartPoint);
        Assert.Equal(new Vector3D(-1, 0, 0), placement.Request.Direction);
        Assert.Equal(0.25, placement.Request.Overlap);
        Assert.ThrowsAny<Exception>(() => CreateSegmentCommand.CreateSegment(_document, type, true, placement.Request,
            placement.HostAnchors, placement.PlacementAlreadySnapped, Log));
        Assert.Null(Context.GetProfileStore().FindById(type.Id));
    }

    [Fact]
    public void Placement_guards_cancelled_pick_and_edge_off_the_face()
    {
        var uiDocument = _session.UIApplication.ActiveUIDocument!;
        var type = Context.GetProfileStore().FindById(P03)!;
        Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() => CreateSegmentCommand.CollectPlacement(uiDocument, type, 0, 0, Log));

        var host = _document.GetElement(new ElementId(322));
        _session.Picks.Enqueue(new Reference(host, new PlanarFace(XYZ.Zero, XYZ.BasisZ), XYZ.Zero));
        _session.Picks.Enqueue(new Reference(host, new Edge(Line.CreateBound(XYZ.Zero, XYZ.BasisZ)), XYZ.Zero));
        Assert.Throws<InvalidOperationException>(() => CreateSegmentCommand.CollectPlacement(uiDocument, type, 0, 0, Log));
    }

    [Fact]
    public void Delete_type_through_the_hub_delete_action()
    {
        var services = Host.GetService<Lormetra.Segments.Infrastructure.Ui.Hub.HubRevitServices>();
        var unused = new SegmentDefinition(Guid.NewGuid(), "P-10", null, SegmentType.Generic, new Dimensions(1, 0.5, 0.01), SegmentColor.Default);
        using (var transaction = new Transaction(_document, "add"))
        {
            transaction.Start();
            Context.GetProfileStore().Save(unused);
            transaction.Commit();
        }

        Assert.Null(Lormetra.Segments.Infrastructure.Ui.Hub.HubCatalogDeleteActions.TryDeleteType(_document, unused.Id, Log, services));
        Assert.Null(Context.GetProfileStore().FindById(unused.Id));
        Assert.False(services.PlateDeleteToastSuppression.IsPlateDeleteToastSuppressed);
    }
}
