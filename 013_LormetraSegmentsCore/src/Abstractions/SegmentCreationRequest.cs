using System;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions
{
    /// <summary>
    /// Represents a segment creation request with placement and geometry parameters.
    /// </summary>
    /// <example>
    /// <![CDATA[
    /// var request = new SegmentCreationRequest(definitionId, startPoint, direction, normal);
    /// ]]>
    /// </example>
    /// <seealso cref="Point3D"/>
    /// <seealso cref="Vector3D"/>
    public sealed class SegmentCreationRequest
    {
        /// <summary>
        /// Initializes a new instance of the SegmentCreationRequest class.
        /// </summary>
        /// <param name="definitionId">Unique identifier of the segment definition.</param>
        /// <param name="startPoint">Start point of the segment.</param>
        /// <param name="direction">Direction vector from start to end.</param>
        /// <param name="normal">Normal vector indicating segment plane.</param>
        /// <param name="isWidthMirrored">Whether the width direction is mirrored.</param>
        /// <param name="overlap">Overlap value in millimetres.</param>
        /// <param name="sideOffset">Side offset from raw start point in millimetres.</param>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentCreationRequest(
        ///     definitionId: Guid.NewGuid(),
        ///     startPoint: new Point3D(0, 0, 0),
        ///     direction: new Vector3D(1, 0, 0),
        ///     normal: new Vector3D(0, 0, 1),
        ///     isWidthMirrored: false,
        ///     overlap: 0.0,
        ///     sideOffset: 0.0
        /// );
        /// ]]>
        /// </example>
        public SegmentCreationRequest(
            Guid definitionId,
            Point3D startPoint,
            Vector3D direction,
            Vector3D normal,
            bool isWidthMirrored = false,
            double overlap = 0d,
            double sideOffset = 0d)
        {
            // No argument is validated. Guid.Empty as definition id, a zero-length direction, or a
            // normal that is not perpendicular to the direction are all accepted and stored as
            // given.
            DefinitionId = definitionId;
            StartPoint = startPoint;
            Direction = direction;
            Normal = normal;
            // The mirroring flag defaults to false.
            IsWidthMirrored = isWidthMirrored;
            // Overlap and side offset are in millimetres, while catalog entries in this area carry
            // lengths in feet, so values must be converted before they are passed in. Both default
            // to zero, and negative values are not rejected.
            Overlap = overlap;
            SideOffset = sideOffset;
        }

        /// <summary>
        /// Gets the definition identifier.
        /// </summary>
        /// <value>
        /// The unique identifier of the segment definition.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentCreationRequest(definitionId, startPoint, direction, normal);
        /// var id = request.DefinitionId;
        /// ]]>
        /// </example>
        public Guid DefinitionId { get; }

        /// <summary>
        /// Gets the start point.
        /// </summary>
        /// <value>
        /// The start point of the segment.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentCreationRequest(definitionId, startPoint, direction, normal);
        /// var start = request.StartPoint;
        /// ]]>
        /// </example>
        public Point3D StartPoint { get; }

        /// <summary>
        /// Gets the direction vector.
        /// </summary>
        /// <value>
        /// The direction vector from start to end.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentCreationRequest(definitionId, startPoint, direction, normal);
        /// var dir = request.Direction;
        /// ]]>
        /// </example>
        public Vector3D Direction { get; }

        /// <summary>
        /// Gets the normal vector.
        /// </summary>
        /// <value>
        /// The normal vector indicating the segment plane.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentCreationRequest(definitionId, startPoint, direction, normal);
        /// var norm = request.Normal;
        /// ]]>
        /// </example>
        public Vector3D Normal { get; }

        /// <summary>
        /// Gets whether the width direction is mirrored.
        /// </summary>
        /// <value>
        /// True if the width direction is mirrored; otherwise, false.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentCreationRequest(definitionId, startPoint, direction, normal, isWidthMirrored: true);
        /// var mirrored = request.IsWidthMirrored;
        /// ]]>
        /// </example>
        public bool IsWidthMirrored { get; }

        /// <summary>
        /// Gets the overlap in millimetres.
        /// </summary>
        /// <value>
        /// The overlap value in millimetres.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentCreationRequest(definitionId, startPoint, direction, normal, overlap: 50.0);
        /// var ovl = request.Overlap;
        /// ]]>
        /// </example>
        public double Overlap { get; }

        /// <summary>
        /// Gets the side offset in millimetres.
        /// </summary>
        /// <value>
        /// The side offset from raw start point in millimetres.
        /// </value>
        /// <example>
        /// <![CDATA[
        /// var request = new SegmentCreationRequest(definitionId, startPoint, direction, normal, sideOffset: 25.0);
        /// var sideOff = request.SideOffset;
        /// ]]>
        /// </example>
        public double SideOffset { get; }

        /// <summary>
        /// Creates a new <see cref="SegmentCreationRequest"/> with updated start point.
        /// </summary>
        /// <param name="startPoint">The new start point.</param>
        /// <returns>A new <see cref="SegmentCreationRequest"/> with the updated start point.</returns>
        /// <example>
        /// <![CDATA[
        /// var newRequest = request.WithStartPoint(new Point3D(10, 20, 30));
        /// ]]>
        /// </example>
        public SegmentCreationRequest WithStartPoint(Point3D startPoint)
            => With(startPoint: startPoint);

        /// <summary>
        /// Creates a new <see cref="SegmentCreationRequest"/> with updated direction.
        /// </summary>
        /// <param name="direction">The new direction vector.</param>
        /// <returns>A new <see cref="SegmentCreationRequest"/> with the updated direction.</returns>
        /// <example>
        /// <![CDATA[
        /// var newRequest = request.WithDirection(new Vector3D(1, 0, 0));
        /// ]]>
        /// </example>
        public SegmentCreationRequest WithDirection(Vector3D direction)
            => With(direction: direction);

        /// <summary>
        /// Creates a new <see cref="SegmentCreationRequest"/> with updated placement (start point, direction, and normal).
        /// </summary>
        /// <param name="startPoint">The new start point.</param>
        /// <param name="direction">The new direction vector.</param>
        /// <param name="normal">The new normal vector.</param>
        /// <returns>A new <see cref="SegmentCreationRequest"/> with the updated placement.</returns>
        /// <example>
        /// <![CDATA[
        /// var newRequest = request.WithPlacement(new Point3D(0, 0, 0), new Vector3D(1, 0, 0), new Vector3D(0, 0, 1));
        /// ]]>
        /// </example>
        public SegmentCreationRequest WithPlacement(Point3D startPoint, Vector3D direction, Vector3D normal)
            => With(startPoint: startPoint, direction: direction, normal: normal);

        /// <summary>
        /// Creates a new <see cref="SegmentCreationRequest"/> with updated width mirroring setting.
        /// </summary>
        /// <param name="isWidthMirrored">Whether the width direction is mirrored.</param>
        /// <returns>A new <see cref="SegmentCreationRequest"/> with the updated width mirroring setting.</returns>
        /// <example>
        /// <![CDATA[
        /// var newRequest = request.WithWidthMirrored(true);
        /// ]]>
        /// </example>
        public SegmentCreationRequest WithWidthMirrored(bool isWidthMirrored)
            => With(isWidthMirrored: isWidthMirrored);

        /// <summary>
        /// Creates a new <see cref="SegmentCreationRequest"/> with updated overlap.
        /// </summary>
        /// <param name="overlap">The new overlap value in millimetres.</param>
        /// <returns>A new <see cref="SegmentCreationRequest"/> with the updated overlap.</returns>
        /// <example>
        /// <![CDATA[
        /// var newRequest = request.WithOverlap(50.0);
        /// ]]>
        /// </example>
        public SegmentCreationRequest WithOverlap(double overlap)
            => With(overlap: overlap);

        /// <summary>
        /// Creates a new <see cref="SegmentCreationRequest"/> with updated side offset.
        /// </summary>
        /// <param name="sideOffset">The new side offset value in millimetres.</param>
        /// <returns>A new <see cref="SegmentCreationRequest"/> with the updated side offset.</returns>
        /// <example>
        /// <![CDATA[
        /// var newRequest = request.WithSideOffset(25.0);
        /// ]]>
        /// </example>
        public SegmentCreationRequest WithSideOffset(double sideOffset)
            => With(sideOffset: sideOffset);

        /// <summary>
        /// Creates a new <see cref="SegmentCreationRequest"/> with optionally updated properties.
        /// </summary>
        /// <param name="startPoint">Optional new start point.</param>
        /// <param name="direction">Optional new direction vector.</param>
        /// <param name="normal">Optional new normal vector.</param>
        /// <param name="isWidthMirrored">Optional new width mirroring flag.</param>
        /// <param name="overlap">Optional new overlap value.</param>
        /// <param name="sideOffset">Optional new side offset value.</param>
        /// <returns>A new <see cref="SegmentCreationRequest"/> with the specified updates.</returns>
        /// <example>
        /// <![CDATA[
        /// var newRequest = request.With(startPoint: new Point3D(10, 20, 30), overlap: 50.0);
        /// ]]>
        /// </example>
        private SegmentCreationRequest With(
            Point3D? startPoint = null,
            Vector3D? direction = null,
            Vector3D? normal = null,
            bool? isWidthMirrored = null,
            double? overlap = null,
            double? sideOffset = null)
        {
            // Every copy method funnels through here and builds a fresh request with the public
            // constructor, so the original instance never changes. DefinitionId is always carried
            // over, so no copy method can switch the definition. Any argument left null keeps the
            // current value through ??. Because only null means "keep", explicit false or 0 are
            // applied normally. Example: a request with Overlap 50 and SideOffset 0, after
            // WithSideOffset(25), has Overlap 50 and SideOffset 25, with the same start point,
            // direction, normal and mirroring.
            return new SegmentCreationRequest(
                DefinitionId,
                startPoint ?? StartPoint,
                direction ?? Direction,
                normal ?? Normal,
                isWidthMirrored ?? IsWidthMirrored,
                overlap ?? Overlap,
                sideOffset ?? SideOffset);
        }
    }
}
