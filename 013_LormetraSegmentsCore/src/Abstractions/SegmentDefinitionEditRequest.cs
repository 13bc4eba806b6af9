using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions
{
    /// <summary>
    /// Represents a request to edit a segment definition with specified metadata and dimensions.
    /// </summary>
    /// <example>
    /// <![CDATA[
    /// var request = new SegmentDefinitionEditRequest(
    ///     Guid.NewGuid(),
    ///     "AB123",
    ///     "Sample Description",
    ///     new Dimensions(100, 200, 300),
    ///     50);
    /// ]]>
    /// </example>
    /// <seealso cref="Dimensions"/>
    public sealed class SegmentDefinitionEditRequest
    {
        /// <summary>
        /// Initializes a new instance of the SegmentDefinitionEditRequest class.
        /// </summary>
        /// <param name="definitionId">The definition identifier.</param>
        /// <param name="mark">The mark string.</param>
        /// <param name="description">The description.</param>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="transparency">The transparency percentage.</param>
        /// <param name="imagePath">Optional image path.</param>
        /// <param name="imagePathSpecified">Whether image path is specified.</param>
        /// <param name="unfoldedWidth">Optional unfolded width.</param>
        /// <param name="scheduleGroup">Optional schedule group.</param>
        /// <param name="ralCode">Optional RAL code.</param>
        /// <param name="constructionColor">Optional construction color.</param>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(
        ///     Guid.NewGuid(),
        ///     "AB123",
        ///     "Sample Description",
        ///     new Dimensions(100, 200, 300),
        ///     50);
        /// ]]>
        /// </example>
        /// <seealso cref="Dimensions"/>
        /// <seealso cref="SegmentColor"/>
        /// <seealso cref="LengthInheritanceMode"/>
        public SegmentDefinitionEditRequest(
            Guid definitionId,
            string mark,
            string? description,
            Dimensions dimensions,
            int transparency,
            string? imagePath = null,
            bool imagePathSpecified = false,
            string? unfoldedWidth = null,
            string? scheduleGroup = null,
            string? ralCode = null,
            SegmentColor? constructionColor = null,
            LengthInheritanceMode? lengthInheritanceMode = null,
            LengthEditScope lengthEditScope = LengthEditScope.AllInstances,
            double? previousLengthForGroupEdit = null,
            string? previousRalForGroupEdit = null,
            SegmentColor? previousConstructionColorForGroupEdit = null,
            IReadOnlyList<Guid>? targetSegmentIdsForLengthEdit = null,
            bool uniqueToSharedConfirmed = false)
        {
            DefinitionId = definitionId;
            // Mark, description, dimensions and transparency are stored unchecked. A null mark, or
            // a transparency outside the documented 0–100, reaches the consumer as is.
            Mark = mark;
            Description = description;
            Dimensions = dimensions;
            Transparency = transparency;
            // After the normalization on the next line, a null ImagePath can come from an omitted
            // argument or from a blank one. ImagePathSpecified is the only field here that records
            // whether the caller meant to set the image path, so it has to be read alongside
            // ImagePath.
            ImagePathSpecified = imagePathSpecified;
            ImagePath = string.IsNullOrWhiteSpace(imagePath) ? null : imagePath;
            // A blank unfolded width becomes null. A non-blank value is kept verbatim as a string,
            // without trimming or parsing.
            UnfoldedWidth = string.IsNullOrWhiteSpace(unfoldedWidth) ? null : unfoldedWidth;
            // The blank check comes before NormalizeScheduleGroup, so that method only ever
            // receives non-blank input. A blank group yields null here, whereas
            // ScheduleGroupCatalogSection maps blank to the ungrouped name.
            ScheduleGroup = string.IsNullOrWhiteSpace(scheduleGroup) ? null : SegmentDefinition.NormalizeScheduleGroup(scheduleGroup);
            // RAL code and construction color are stored exactly as passed. Unlike the strings
            // above, a blank RAL code is kept and is not turned into null.
            RalCode = ralCode;
            ConstructionColor = constructionColor;
            LengthInheritanceMode = lengthInheritanceMode;
            // The scope defaults to AllInstances. The previous-value fields and target ids below
            // are only carried; nothing here requires them to be set for a narrower scope, or
            // empty for AllInstances.
            LengthEditScope = lengthEditScope;
            PreviousLengthForGroupEdit = previousLengthForGroupEdit;
            PreviousRalForGroupEdit = previousRalForGroupEdit;
            PreviousConstructionColorForGroupEdit = previousConstructionColorForGroupEdit;
            // The target id list is stored by reference. Null and an empty list are both accepted
            // and stay distinct values.
            TargetSegmentIdsForLengthEdit = targetSegmentIdsForLengthEdit;
            UniqueToSharedConfirmed = uniqueToSharedConfirmed;
        }

        /// <summary>
        /// Gets the definition identifier.
        /// </summary>
        /// <value>
        /// The unique identifier of the segment definition.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency);
        /// var id = request.DefinitionId;
        /// ]]>
        /// </example>
        public Guid DefinitionId { get; }

        /// <summary>
        /// Gets the mark string.
        /// </summary>
        /// <value>
        /// The mark identifier string.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, "AB123", description, dimensions, transparency);
        /// var markStr = request.Mark;
        /// ]]>
        /// </example>
        public string Mark { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The segment definition description.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, "Sample Description", dimensions, transparency);
        /// var desc = request.Description;
        /// ]]>
        /// </example>
        public string? Description { get; }

        /// <summary>
        /// Gets the dimensions.
        /// </summary>
        /// <value>
        /// The <see cref="Dimensions"/> of the segment definition.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency);
        /// var dims = request.Dimensions;
        /// ]]>
        /// </example>
        public Dimensions Dimensions { get; }

        /// <summary>
        /// Gets the transparency percentage.
        /// </summary>
        /// <value>
        /// The transparency percentage (0-100).
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, 50);
        /// var transparency = request.Transparency;
        /// ]]>
        /// </example>
        public int Transparency { get; }

        /// <summary>
        /// Gets the optional image path.
        /// </summary>
        /// <value>
        /// The image path, or null if not specified.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, imagePath: "path/to/image.png");
        /// var img = request.ImagePath;
        /// ]]>
        /// </example>
        public string? ImagePath { get; }

        /// <summary>
        /// Gets whether the image path is specified.
        /// </summary>
        /// <value>
        /// True if image path is specified; otherwise, false.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, imagePath: "path/to/image.png", imagePathSpecified: true);
        /// var specified = request.ImagePathSpecified;
        /// ]]>
        /// </example>
        public bool ImagePathSpecified { get; }

        /// <summary>
        /// Gets the optional unfolded width.
        /// </summary>
        /// <value>
        /// The unfolded width string, or null if not set.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, unfoldedWidth: "110");
        /// var width = request.UnfoldedWidth;
        /// ]]>
        /// </example>
        public string? UnfoldedWidth { get; }

        /// <summary>
        /// Gets the optional schedule group.
        /// </summary>
        /// <value>
        /// The schedule group name, or null if not set.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, scheduleGroup: "Group A");
        /// var group = request.ScheduleGroup;
        /// ]]>
        /// </example>
        public string? ScheduleGroup { get; }

        /// <summary>
        /// Gets the optional RAL code.
        /// </summary>
        /// <value>
        /// The RAL code string, or null if not set.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, ralCode: "RAL 1023");
        /// var ral = request.RalCode;
        /// ]]>
        /// </example>
        public string? RalCode { get; }

        /// <summary>
        /// Gets the optional construction color.
        /// </summary>
        /// <value>
        /// The <see cref="SegmentColor"/>, or null if not set.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, constructionColor: new SegmentColor(255, 0, 0));
        /// var color = request.ConstructionColor;
        /// ]]>
        /// </example>
        public SegmentColor? ConstructionColor { get; }

        /// <summary>
        /// Gets the optional length inheritance mode.
        /// </summary>
        /// <value>
        /// The <see cref="LengthInheritanceMode"/>, or null if not set.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, lengthInheritanceMode: LengthInheritanceMode.AutoUpdate);
        /// var mode = request.LengthInheritanceMode;
        /// ]]>
        /// </example>
        public LengthInheritanceMode? LengthInheritanceMode { get; }

        /// <summary>
        /// Gets the length edit scope.
        /// </summary>
        /// <value>
        /// The <see cref="LengthEditScope"/> for editing scope.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, lengthEditScope: LengthEditScope.AllInstances);
        /// var scope = request.LengthEditScope;
        /// ]]>
        /// </example>
        /// <seealso cref="LengthEditScope"/>
        public LengthEditScope LengthEditScope { get; }

        /// <summary>
        /// Gets the previous length for group edit.
        /// </summary>
        /// <value>
        /// The previous length in feet, or null if not applicable.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, previousLengthForGroupEdit: 10.0);
        /// var prevLen = request.PreviousLengthForGroupEdit;
        /// ]]>
        /// </example>
        public double? PreviousLengthForGroupEdit { get; }

        /// <summary>
        /// Gets the previous RAL code for group edit.
        /// </summary>
        /// <value>
        /// The previous RAL code string, or null if not applicable.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, previousRalForGroupEdit: "RAL 1023");
        /// var prevRal = request.PreviousRalForGroupEdit;
        /// ]]>
        /// </example>
        public string? PreviousRalForGroupEdit { get; }

        /// <summary>
        /// Gets the previous construction color for group edit.
        /// </summary>
        /// <value>
        /// The previous <see cref="SegmentColor"/>, or null if not applicable.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentDefinitionEditRequest(definitionId, mark, description, dimensions, transparency, previousConstructionColorForGroupEdit: new SegmentColor(255, 0, 0));
        /// var prevColor = request.PreviousConstructionColorForGroupEdit;
        /// ]]>
        /// </example>
        public SegmentColor? PreviousConstructionColorForGroupEdit { get; }

        /// <summary>
        /// Gets the target segment IDs for length edit.
        /// </summary>
        public IReadOnlyList<Guid>? TargetSegmentIdsForLengthEdit { get; }
        /// <summary>
        /// This flag is false unless the caller sets it. ForLengthModeToggle forwards its own
        /// argument here, so a toggle built with a confirmation keeps that confirmation.
        /// </summary>
        public bool UniqueToSharedConfirmed { get; }

        /// <summary>
        /// Creates a request that only toggles the length inheritance mode and preserves all other definition data.
        /// </summary>
        public static SegmentDefinitionEditRequest ForLengthModeToggle(
            SegmentDefinition definition,
            LengthInheritanceMode targetMode,
            bool uniqueToSharedConfirmed = false)
        {
            // This copies every field from the definition, so the request differs from the current
            // definition only in the length mode. The definition must be non-null, since
            // definition.Id is read without a check. imagePathSpecified is false even though
            // ImagePath is copied. The scope is fixed to AllInstances, and the previous-value
            // fields and target ids stay null. The copied strings still pass through the
            // constructor's normalization, so a blank ImagePath, UnfoldedWidth or ScheduleGroup on
            // the definition becomes null here.
            return new SegmentDefinitionEditRequest(
                definition.Id,
                definition.Mark,
                definition.Description,
                definition.Dimensions,
                definition.Transparency,
                definition.ImagePath,
                imagePathSpecified: false,
                definition.UnfoldedWidth,
                definition.ScheduleGroup,
                definition.RalCode,
                definition.ConstructionColor,
                targetMode,
                LengthEditScope.AllInstances,
                uniqueToSharedConfirmed: uniqueToSharedConfirmed);
        }
    }
}
