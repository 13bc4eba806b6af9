/*
 * Runs the document context against a copy of the sample model. One test reads the stored types,
 * segments and plate links. One checks that saves and deletes through the stores persist only when
 * their transaction commits, and one checks that writing with no open transaction throws. Each
 * test copies the sample into its own temporary folder, which Dispose removes.
 */
using Autodesk.Revit.DB;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.Infrastructure;
using RevitStandIn;
using Serilog;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lormetra.Segments.Tests;

/// <summary>The per-document context the tools share: types, segments and plates read from the model's storage.</summary>
public sealed class DocumentStorageTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so each test gets a fresh folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("segments-tests-").FullName;
    private static readonly ILogger Log = new LoggerConfiguration().CreateLogger();

    public void Dispose() => Directory.Delete(_folder, true);

    private Document OpenSample()
    {
        var path = Path.Combine(_folder, "model.json");
        // Edits land on the copy, leaving the sample shipped with the tests unchanged.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "segments-sample.json"), path);
        return new HostSession().OpenModel(path).Document;
    }

    [Fact]
    public void Sample_model_reads_its_types_segments_and_plates()
    {
        var context = new DocumentContext(OpenSample(), Log);

        var types = context.GetProfileStore().GetAll();
        var segments = context.GetSegmentStore().GetAll();

        // The sample holds three types; P-02 is the Unique one, in the Walls group.
        Assert.Equal(["P-01", "P-02", "P-03"], types.Select(t => t.Mark).Order());
        var unique = types.Single(t => t.Mark == "P-02");
        Assert.Equal(LengthInheritanceMode.Unique, unique.LengthInheritanceMode);
        Assert.Equal("Walls", unique.ScheduleGroup);
        Assert.Equal(3, segments.Count);
        var own = segments.Single(s => s.DefinitionId == unique.Id);
        Assert.Equal(("3020", new SegmentColor(204, 6, 5)), (own.RalCode, own.ConstructionColor));
        // The plate index maps the segment id to the element id of its plate.
        Assert.True(context.GetPlateIndex().TryGetElementId(own.Id, out var plate));
        Assert.Equal(322, plate.Value);
    }

    [Fact]
    public void Saved_records_last_only_when_the_transaction_commits()
    {
        var document = OpenSample();
        var context = new DocumentContext(document, Log);
        var type = new SegmentDefinition(Guid.NewGuid(), "P-03", "New plate", SegmentType.Generic,
            new Dimensions(2, 0.5, 0.01), SegmentColor.Default, scheduleGroup: "Roof", ralCode: "5010");
        var segment = new Segment(Guid.NewGuid(), type.Id, new Point3D(1, 2, 3), new Vector3D(1, 0, 0), new Vector3D(0, 0, 1), 2);

        using (var rolledBack = new Transaction(document, "rolled back"))
        {
            rolledBack.Start();
            context.GetProfileStore().Save(type);
            context.GetSegmentStore().Save(segment);
            rolledBack.RollBack();
        }
        // After the rollback neither record is found, even through the same context.
        Assert.Null(context.GetProfileStore().FindById(type.Id));
        Assert.Null(context.GetSegmentStore().FindById(segment.Id));

        using (var committed = new Transaction(document, "committed"))
        {
            committed.Start();
            context.GetProfileStore().Save(type);
            context.GetSegmentStore().Save(segment);
            // Saving again with the same id replaces the record: the mark changes and the RAL set
            // earlier stays.
            context.GetProfileStore().Save(type.With(mark: "P-03a"));
            // Removes one sample segment of another type, so the segment count below nets out.
            context.GetSegmentStore().Delete(context.GetSegmentStore().GetAll().First(s => s.DefinitionId != type.Id).Id);
            committed.Commit();
        }
        // A new context rereads everything from the document.
        var reread = new DocumentContext(document, Log);
        Assert.Equal("P-03a", reread.GetProfileStore().FindById(type.Id).Mark);
        Assert.Equal("5010", reread.GetProfileStore().FindById(type.Id).RalCode);
        Assert.Equal(new Point3D(1, 2, 3), reread.GetSegmentStore().FindById(segment.Id).StartPoint);
        // Three sample segments, plus one saved, minus one deleted.
        Assert.Equal(3, reread.GetSegmentStore().GetAll().Count);
        // Three sample types plus the new one; the second save of the same id added no record.
        Assert.Equal(4, reread.GetProfileStore().GetAll().Count);
    }

    [Fact]
    public void Writing_outside_a_transaction_is_refused()
    {
        var context = new DocumentContext(OpenSample(), Log);
        var segment = context.GetSegmentStore().GetAll()[0];

        // The store refuses with the Revit API exception for changes made outside a transaction.
        Assert.Throws<Autodesk.Revit.Exceptions.ModificationOutsideTransactionException>(() => context.GetSegmentStore().Save(segment.WithLength(9)));
    }
}
