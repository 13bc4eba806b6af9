using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Storage;
using Serilog;

namespace App.FaceCorners
{
    /// <summary>
    /// Readiness of a document's schedule parameters, and the preparation that makes them ready:
    /// binds the shared parameters and writes them on plates that lack their values.
    /// </summary>
    public sealed class ParameterChecker
    {
        private readonly SharedParameterBinder _binder;
        private readonly SegmentWriter _writer;
        private readonly Func<Document, Lormetra.Segments.Infrastructure.DocumentContext> _contexts;

        public ParameterChecker(SharedParameterBinder binder, SegmentWriter writer, Func<Document, Lormetra.Segments.Infrastructure.DocumentContext> contexts)
        {
            _binder = binder ?? throw new ArgumentNullException(nameof(binder));
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            _contexts = contexts ?? throw new ArgumentNullException(nameof(contexts));
        }

        /// <summary>True when one of the add-in's shared parameters is not bound in the document.</summary>
        public bool IsMissing(Document document) => _binder.HasMissingParameters(document);

        /// <summary>
        /// Binds the parameters and backfills the plates whose type mark is not written yet; needs the
        /// caller's open transaction.
        /// </summary>
        public ParameterPreparation Prepare(Document document, ILogger logger)
        {
            _binder.SyncSharedParameters(document);
            var context = _contexts(document);
            PlateIndex plates = context.GetPlateIndex();
            Dictionary<Guid, SegmentDefinition> definitions = context.GetProfileStore().GetAll().ToDictionary(d => d.Id);
            int backfilled = 0;
            foreach (Segment segment in context.GetSegmentStore().GetAll())
            {
                if (definitions.TryGetValue(segment.DefinitionId, out SegmentDefinition definition)
                    && plates.TryGetElementId(segment.Id, out ElementId plateId)
                    && document.GetElement(plateId) is Element plate
                    && !_writer.TryReadMark(plate, out _))
                {
                    _writer.Write(plate, segment, definition, isNew: true);
                    backfilled++;
                }
            }

            logger.Information("Segments: {Count} plate(s) backfilled with schedule parameters", backfilled);
            return new ParameterPreparation(new ScheduleGroupRegistry(), backfilled);
        }
    }

    /// <summary>What <see cref="ParameterChecker.Prepare"/> did.</summary>
    public sealed record ParameterPreparation(ScheduleGroupRegistry Registry, int BackfilledPlateCount);

    /// <summary>
    /// The schedule group names as the plates and schedules hold them.
    /// </summary>
    public sealed class ScheduleGroupRegistry
    {
        /// <summary>Schedules renamed to their group's name while preparing.</summary>
        public int RenamedScheduleCount { get; internal set; }

        public string CanonicalizeSegmentName(string name) => SegmentDefinition.NormalizeScheduleGroup(name);
    }
}
