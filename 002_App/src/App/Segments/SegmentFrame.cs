/*
 * Immutable value record holding a segment's origin point, two axis vectors and a length.
 */
using Lormetra.Segments.Domain.ValueObjects;

namespace App.Segments
{
	public readonly record struct SegmentFrame(
		Point3D Origin,
		Vector3D AxisX,
		Vector3D AxisY,
		double Length)
	{
	}
}
