/*
 * Holds a reference edge as two 3D endpoints, compared by value.
 */
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.Abstractions;

public record struct SnapPlacementContext(
	Point3D ReferenceEdgeStart,
	Point3D ReferenceEdgeEnd);
