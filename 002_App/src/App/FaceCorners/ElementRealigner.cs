/*
 * Recomputes where stored segments should start and writes back those whose stored start point has
 * drifted. Both entry points check their arguments and resolve each segment's start through
 * StartPointResolver, using the document, the segment's definition and the plate index. They save
 * a copy with the new start only when the gap exceeds the drift tolerance. RealignDefinition works
 * over every segment of one definition, while RealignDefinitions works over a list of segment ids
 * whose segments may belong to different definitions. Each returns how many segments it saved.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using App.Updates;
using Autodesk.Revit.DB;
using Lormetra.Segments.Domain.ValueObjects;
using Resources;

namespace App.FaceCorners
{
    /// <summary>
    /// Moves stored segments whose recomputed start point has drifted away from the stored one.
    /// </summary>
    internal static class ElementRealigner
    {
        /// <summary>
        /// Equals 1 mm in feet (1 / 304.8); a segment moves only when the distance is strictly
        /// greater, so a drift of exactly this value is left alone.
        /// </summary>
        private const double DriftToleranceFeet = 0.0032808398950131233;

        /// <summary>
        /// Realigns every stored segment that belongs to the given definition.
        /// Returns the number of segments that were moved.
        /// </summary>
        public static int RealignDefinition(Document document, Guid definitionId, ISegmentRepository segments, ISegmentDefinitionRepository definitions, PlateIndex plates)
        {
            // Each null check passes a parameter name taken from the string table.
            if (document == null)
            {
                throw new ArgumentNullException(StringTable.CachedText023());
            }

            if (segments == null)
            {
                throw new ArgumentNullException(StringTable.CachedText227());
            }

            if (definitions == null)
            {
                throw new ArgumentNullException(StringTable.CachedText228());
            }

            if (plates == null)
            {
                throw new ArgumentNullException(StringTable.CachedText207());
            }

            SegmentDefinition definition = definitions.FindById(definitionId);
            // An unknown definition id is not an error: the segment repository is never read and 0
            // is returned.
            if (definition == null)
            {
                return 0;
            }

            // ToList fixes the set before the loop, so the Save calls below do not change what is
            // being iterated.
            List<Segment> ownedSegments = segments.GetAll().Where(segment => segment.DefinitionId == definitionId).ToList();
            int corrected = 0;

            foreach (Segment segment in ownedSegments)
            {
                Point3D start = StartPointResolver.Resolve(document, segment, definition, plates);
                // For example, a stored start at (0,0,0) and a resolved start at (0.002,0,0) is
                // kept, but a resolved start at (0.01,0,0) is saved.
                if (start.DistanceTo(segment.StartPoint) > DriftToleranceFeet)
                {
                    Segment moved = segment.WithStartPoint(start);
                    segments.Save(moved);
                    corrected++;
                }
            }

            return corrected;
        }

        /// <summary>
        /// Realigns the stored segments with the given identifiers.
        /// Returns the number of segments that were moved.
        /// </summary>
        public static int RealignDefinitions(Document document, IEnumerable<Guid> segmentIds, ISegmentRepository segments, ISegmentDefinitionRepository definitions, PlateIndex plates)
        {
            if (document == null)
            {
                throw new ArgumentNullException(StringTable.CachedText023());
            }

            if (segmentIds == null)
            {
                throw new ArgumentNullException(StringTable.CachedText229());
            }

            if (segments == null)
            {
                throw new ArgumentNullException(StringTable.CachedText227());
            }

            if (definitions == null)
            {
                throw new ArgumentNullException(StringTable.CachedText228());
            }

            if (plates == null)
            {
                throw new ArgumentNullException(StringTable.CachedText207());
            }

            int corrected = 0;

            // Ids are read in one pass. An id with no stored segment, or whose definition is gone,
            // is skipped without counting, and a repeated id is looked up and checked again.
            foreach (Guid segmentId in segmentIds)
            {
                Segment segment = segments.FindById(segmentId);
                if (segment == null)
                {
                    continue;
                }

                SegmentDefinition definition = definitions.FindById(segment.DefinitionId);
                if (definition == null)
                {
                    continue;
                }

                Point3D start = StartPointResolver.Resolve(document, segment, definition, plates);
                if (start.DistanceTo(segment.StartPoint) > DriftToleranceFeet)
                {
                    Segment moved = segment.WithStartPoint(start);
                    segments.Save(moved);
                    corrected++;
                }
            }

            return corrected;
        }
    }
}
