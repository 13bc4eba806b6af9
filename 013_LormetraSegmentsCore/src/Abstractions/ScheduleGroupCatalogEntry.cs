using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions
{
    /// <summary>
    /// Represents a catalog entry for a schedule group containing a segment definition and included instances.
    /// </summary>
    /// <example>
    /// <![CDATA[
    /// var definition = new SegmentDefinition(...);
    /// var plateIds = new List<PlateId> { PlateId.Parse("AB123") };
    /// var segmentIds = new List<Guid> { Guid.NewGuid() };
    /// var entry = new ScheduleGroupCatalogEntry(definition, 1, plateIds, segmentIds);
    /// ]]>
    /// </example>
    /// <seealso cref="SegmentDefinition"/>
    /// <seealso cref="PlateId"/>
    /// <seealso cref="SegmentColor"/>
    public sealed class ScheduleGroupCatalogEntry
    {
        /// <summary>
        /// Initializes a new instance of the ScheduleGroupCatalogEntry class.
        /// </summary>
        /// <param name="definition">The segment definition.</param>
        /// <param name="includedInstanceCount">Number of included instances.</param>
        /// <param name="includedPlateIds">Read-only list of included plate identifiers.</param>
        /// <param name="includedSegmentIds">Read-only list of included segment GUIDs.</param>
        /// <param name="lengthFeet">Optional length in feet.</param>
        /// <param name="ralCode">Optional RAL color code.</param>
        /// <param name="constructionColor">Optional construction color.</param>
        /// <exception cref="ArgumentNullException">Thrown when definition, includedPlateIds, or includedSegmentIds is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when includedInstanceCount is less than or equal to zero.</exception>
        /// <exception cref="ArgumentException">Thrown when list counts don't match includedInstanceCount.</exception>
        /// <example>
        /// <![CDATA[
        /// var definition = new SegmentDefinition(...);
        /// var plateIds = new List<PlateId> { PlateId.Parse("AB123") };
        /// var segmentIds = new List<Guid> { Guid.NewGuid() };
        /// var entry = new ScheduleGroupCatalogEntry(definition, 1, plateIds, segmentIds);
        /// ]]>
        /// </example>
        public ScheduleGroupCatalogEntry(
            SegmentDefinition definition,
            int includedInstanceCount,
            IReadOnlyList<PlateId> includedPlateIds,
            IReadOnlyList<Guid> includedSegmentIds,
            double? lengthFeet = null,
            string? ralCode = null,
            SegmentColor? constructionColor = null)
        {
            // The definition null check runs first, so a call with several bad arguments reports
            // the definition.
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            // Zero is rejected as well as negatives, so an entry always has at least one included
            // instance. SegmentDefinitionCatalogEntry, by contrast, allows zero.
            if (includedInstanceCount <= 0) throw new ArgumentOutOfRangeException(nameof(includedInstanceCount));
            // Both lists are null-checked before the count checks below read .Count. A null list
            // therefore raises ArgumentNullException rather than NullReferenceException.
            IncludedPlateIds = includedPlateIds ?? throw new ArgumentNullException(nameof(includedPlateIds));
            IncludedSegmentIds = includedSegmentIds ?? throw new ArgumentNullException(nameof(includedSegmentIds));
            // Both id lists must be exactly as long as the count. With includedInstanceCount 3,
            // that means 3 plate ids and 3 segment GUIDs. Only lengths are compared; duplicates
            // and item order are not checked.
            if (includedPlateIds.Count != includedInstanceCount) throw new ArgumentException("Plate id count must match included instance count.", nameof(includedPlateIds));
            if (includedSegmentIds.Count != includedInstanceCount) throw new ArgumentException("Segment id count must match included instance count.", nameof(includedSegmentIds));
            IncludedInstanceCount = includedInstanceCount;
            // The optional values are stored unchecked. Null means absent, and a zero or negative
            // length or a blank RAL code passes through as given.
            LengthFeet = lengthFeet;
            RalCode = ralCode;
            ConstructionColor = constructionColor;
        }

        /// <summary>
        /// Gets the segment definition.
        /// </summary>
        public SegmentDefinition Definition { get; }

        /// <summary>
        /// Gets the number of included instances.
        /// </summary>
        public int IncludedInstanceCount { get; }

        /// <summary>
        /// Gets the included plate identifiers.
        /// </summary>
        public IReadOnlyList<PlateId> IncludedPlateIds { get; }

        /// <summary>
        /// Gets the included segment GUIDs.
        /// </summary>
        public IReadOnlyList<Guid> IncludedSegmentIds { get; }

        /// <summary>
        /// Gets the optional length in feet.
        /// </summary>
        public double? LengthFeet { get; }

        /// <summary>
        /// Gets the optional RAL color code.
        /// </summary>
        public string? RalCode { get; }

        /// <summary>
        /// Gets the optional construction color.
        /// </summary>
        public SegmentColor? ConstructionColor { get; }
    }
}
