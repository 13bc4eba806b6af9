/*
 * Holds immutable segment data: each SegmentDefinition pairs a SegmentProfile with a piece count
 * and two per-piece lists of equal length, plus optional weight, RAL code and color. SegmentGroup
 * bundles such definitions under a name. All checks run in the constructors, so any instance that
 * exists already meets its rules.
 */
using System;
using System.Collections.Generic;

using Lormetra.Segments.Domain.ValueObjects;

namespace Model
{
    /// <summary>
    /// Every field is readonly and only getters are exposed, so values never change after
    /// construction.
    /// </summary>
    public sealed class SegmentDefinition
    {
        private readonly SegmentProfile _origin;
        private readonly int _segmentCount;
        private readonly IReadOnlyList<PlateId> _plateIds;
        private readonly IReadOnlyList<Guid> _segmentIds;
        private readonly double? _weight;
        private readonly string _ralCode;
        private readonly SegmentColor? _color;

        public SegmentDefinition(
            SegmentProfile pick,
            int pieceCount,
            IReadOnlyList<PlateId> plateIds,
            IReadOnlyList<Guid> titleBlockElementUniqueIds,
            double? dekorangleZuschnittLaengeMillimeter = null,
            string ralCode = null,
            SegmentColor? color = null)
        {
            // The profile is checked first, so a null profile is reported even when other
            // arguments are also invalid.
            _origin = pick ?? throw new ArgumentNullException(nameof(pick));
            // Zero or negative counts are rejected, so each definition has at least one piece.
            if (pieceCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pieceCount));
            }

            if (plateIds == null)
            {
                throw new ArgumentNullException(nameof(plateIds));
            }

            if (titleBlockElementUniqueIds == null)
            {
                throw new ArgumentNullException(nameof(titleBlockElementUniqueIds));
            }

            // Both lists must hold exactly one entry per piece: with pieceCount 3, three plate ids
            // and three Guids pass, while two of either throws.
            if (plateIds.Count != pieceCount)
            {
                throw new ArgumentException("plateIds length does not match pieceCount", nameof(plateIds));
            }

            if (titleBlockElementUniqueIds.Count != pieceCount)
            {
                throw new ArgumentException(
                    "titleBlockElementUniqueIds length does not match pieceCount",
                    nameof(titleBlockElementUniqueIds));
            }

            _segmentCount = pieceCount;
            // The lists are stored as given, not copied, so index i in PlateIds and SegmentIds
            // refers to the same piece i.
            _plateIds = plateIds;
            _segmentIds = titleBlockElementUniqueIds;
            // The optional values are stored unchanged; null means no value was supplied.
            _weight = dekorangleZuschnittLaengeMillimeter;
            _ralCode = ralCode;
            _color = color;
        }

        public SegmentProfile Origin
        {
            get
            {
                return _origin;
            }
        }

        public int SegmentCount
        {
            get
            {
                return _segmentCount;
            }
        }

        public IReadOnlyList<PlateId> PlateIds
        {
            get
            {
                return _plateIds;
            }
        }

        public IReadOnlyList<Guid> SegmentIds
        {
            get
            {
                return _segmentIds;
            }
        }

        public double? Weight
        {
            get
            {
                return _weight;
            }
        }

        public string RalCode
        {
            get
            {
                return _ralCode;
            }
        }

        public SegmentColor? Color
        {
            get
            {
                return _color;
            }
        }
    }

    public sealed class SegmentGroup
    {
        private readonly string _name;
        private readonly IReadOnlyList<SegmentDefinition> _segments;

        public SegmentGroup(string schemaId, IReadOnlyList<SegmentDefinition> lines)
        {
            // A null, empty or whitespace name falls back to a fixed default; otherwise it is
            // trimmed, so " A1 " becomes "A1".
            _name = string.IsNullOrWhiteSpace(schemaId) ? "SP-29" : schemaId.Trim();
            // An empty list is accepted; only null throws, and the entries themselves are not
            // checked.
            _segments = lines ?? throw new ArgumentNullException(nameof(lines));
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public IReadOnlyList<SegmentDefinition> Segments
        {
            get
            {
                return _segments;
            }
        }
    }
}
