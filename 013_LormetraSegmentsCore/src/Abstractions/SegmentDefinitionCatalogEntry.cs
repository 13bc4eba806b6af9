using System;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.Abstractions
{
    /// <summary>
    /// Represents an entry in the segment definition catalog with instance count information.
    /// </summary>
    /// <example>
    /// <![CDATA[
    /// var definition = new SegmentDefinition(...);
    /// var entry = new SegmentDefinitionCatalogEntry(definition, 3);
    /// ]]>
    /// </example>
    /// <seealso cref="SegmentDefinition"/>
    /// <seealso cref="SegmentDefinitionCatalogResult"/>
    public sealed class SegmentDefinitionCatalogEntry
    {
        /// <summary>
        /// Initializes a new instance of the SegmentDefinitionCatalogEntry class.
        /// </summary>
        /// <param name="definition">The segment definition.</param>
        /// <param name="instanceCount">Number of instances of this definition.</param>
        /// <exception cref="ArgumentNullException">Thrown when definition is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when instanceCount is negative.</exception>
        /// <example>
        /// <![CDATA[
        /// var definition = new SegmentDefinition(...);
        /// var entry = new SegmentDefinitionCatalogEntry(definition, 3);
        /// ]]>
        /// </example>
        public SegmentDefinitionCatalogEntry(SegmentDefinition definition, int instanceCount)
        {
            // A null definition is rejected before the count is checked, so a call with both
            // arguments invalid reports the definition.
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));

            // Zero is allowed, so a catalog can list a definition that has no placed instances;
            // only negative counts are rejected. ScheduleGroupCatalogEntry requires at least one
            // instance instead.
            if (instanceCount < 0)
                throw new ArgumentOutOfRangeException(nameof(instanceCount));

            InstanceCount = instanceCount;
        }

        /// <summary>
        /// Gets the segment definition.
        /// </summary>
        /// <value>
        /// The <see cref="SegmentDefinition"/>.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var entry = new SegmentDefinitionCatalogEntry(definition, 3);
        /// var def = entry.Definition;
        /// ]]>
        /// </example>
        public SegmentDefinition Definition { get; }

        /// <summary>
        /// Gets the instance count.
        /// </summary>
        /// <value>
        /// The number of instances.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var entry = new SegmentDefinitionCatalogEntry(definition, 3);
        /// var count = entry.InstanceCount;
        /// ]]>
        /// </example>
        public int InstanceCount { get; }
    }
}
