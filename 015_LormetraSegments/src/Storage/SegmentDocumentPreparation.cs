using System;
using App.FaceCorners;
using Autodesk.Revit.DB;
using Lormetra.Segments.Infrastructure;
using Serilog;

namespace Lormetra.Segments.Storage;

/// <summary>
/// First step of the hub's opening: the add-in's shared parameters are bound to the document when
/// some are missing, and the plates already placed get their values (ParameterChecker.Prepare).
/// </summary>
public sealed class SegmentStoreInitializer
{
    private readonly ParameterChecker _parameters;

    public SegmentStoreInitializer(ParameterChecker parameters) => _parameters = parameters;

    public void Initialize(Document document, ILogger log)
    {
        if (!_parameters.IsMissing(document))
            return;

        using var transaction = new Transaction(document, "Lormetra: Segment Parameters");
        transaction.Start();
        var preparation = _parameters.Prepare(document, log);
        transaction.Commit();
        log.Information("Lormetra.Segments: shared parameters bound ({Preparation}).", preparation);
    }
}

/// <summary>
/// Second step of the hub's opening: the segment schedules made by an older layout get the columns
/// and filters of the current one.
/// </summary>
public sealed class SegmentSchemaUpdater
{
    public void Update(Document document, ILogger log)
    {
        Transaction transaction = null;
        try
        {
            foreach (ViewSchedule schedule in ViewScheduleFinder.GetAllSchedules(document))
            {
                if (!ViewScheduleFinder.TryGetScheduleGroup(document, schedule, out var group)
                    || !ScheduleConfigurator.NeedsScheduleUpdate(document, schedule, group))
                    continue;

                if (transaction is null)
                {
                    transaction = new Transaction(document, "Lormetra: Segment Schedules Update");
                    transaction.Start();
                }

                ScheduleConfigurator.ApplySchedule(document, schedule, group, log);
                log.Information("Lormetra.Segments: schedule '{Name}' brought up to date.", schedule.Name);
            }

            transaction?.Commit();
        }
        finally
        {
            transaction?.Dispose();
        }
    }
}

/// <summary>
/// Last step of the hub's opening: the document's plate index is read again from the model, so the
/// hub starts from what the model holds now.
/// </summary>
public sealed class SegmentIndexBuilder
{
    private readonly Func<Document, DocumentContext> _contexts;

    public SegmentIndexBuilder(Func<Document, DocumentContext> contexts) => _contexts = contexts;

    public void Build(Document document, ILogger log)
    {
        var context = _contexts(document);
        context.InvalidateAll();
        context.GetPlateIndex();
        log.Debug("Lormetra.Segments: plate index built for '{Title}'.", document.Title);
    }
}
