/*
 * Pairs a start and an end Point3D as an immutable value with value equality.
 */
using Lormetra.Segments.Domain.ValueObjects;

namespace Model
{
    public readonly record struct Segment(Point3D Start, Point3D End);
}
