/*
 * Static point and vector helpers for laying out segment outlines and choosing sectors in 3D; they
 * share no state. BasisNormal and TranslateAlongDirection feed BuildRectangleCorners, which yields
 * a four-corner outline. The projection helpers feed the reach and distance checks against an
 * endpoint or a segment run. SelectBestSector ranks anchors by how directly each faces a target
 * around an axis, and breaks near ties first by alignment with a preferred axis and then by
 * alignment with a segment.
 */
using System.Linq;

namespace App.Segments
{
public static class GeometryMath
{
 /// <summary>
 /// Cosine gap within which two sectors count as facing equally well, so the alignment flags
 /// decide. Example: 0.80 vs 0.70 is a near tie, while 0.96 beats 0.80 outright because 0.96 &gt;
 /// 0.95.
 /// </summary>
 const double SectorAmbiguityThreshold=0.15;
   /// <summary>
   /// Returns the normalized Cross of axis and reference. A zero axis defaults to Z and a zero
   /// reference to X. If they are parallel, Y is tried instead, or X when the axis is close to Y; Y
   /// is the last fallback.
   /// </summary>
   public static Lormetra.Segments.Domain.ValueObjects.Vector3D BasisNormal(Lormetra.Segments.Domain.ValueObjects.Vector3D referenceVector,Lormetra.Segments.Domain.ValueObjects.Vector3D axisVector)
    {var primary=axisVector.IsZeroLength?new Lormetra.Segments.Domain.ValueObjects.Vector3D(0,0,1):axisVector.Normalize();
var reference=referenceVector.IsZeroLength?new Lormetra.Segments.Domain.ValueObjects.Vector3D(1,0,0):referenceVector.Normalize();
var secondary=primary.Cross(reference);
if(secondary.IsZeroLength){Lormetra.Segments.Domain.ValueObjects.Vector3D fallback=System.Math.Abs(primary.Dot(new Lormetra.Segments.Domain.ValueObjects.Vector3D(0,1,0)))<0.9?new Lormetra.Segments.Domain.ValueObjects.Vector3D(0,1,0):new Lormetra.Segments.Domain.ValueObjects.Vector3D(1,0,0);secondary=primary.Cross(fallback);}
return secondary.IsZeroLength?new Lormetra.Segments.Domain.ValueObjects.Vector3D(0,1,0):secondary.Normalize();}
    /// <summary>
    /// Moves against the direction: from (5,0,0) with direction +X and distance 2, the result is
    /// (3,0,0).
    /// </summary>
    public static Lormetra.Segments.Domain.ValueObjects.Point3D TranslateAlongDirection(Lormetra.Segments.Domain.ValueObjects.Point3D point,Lormetra.Segments.Domain.ValueObjects.Vector3D direction,double distance)
        {var unit=direction.IsZeroLength?new Lormetra.Segments.Domain.ValueObjects.Vector3D(1,0,0):direction.Normalize();return point.Translate(unit.Scale(-distance));}
    public static System.Collections.Generic.IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> BuildRectangleCorners(Lormetra.Segments.Domain.ValueObjects.Point3D origin,Lormetra.Segments.Domain.ValueObjects.Vector3D direction,Lormetra.Segments.Domain.ValueObjects.Vector3D normal,double length,double width,bool flip=false,double setback=0,double offset=0)
        {var unit=direction.IsZeroLength?new Lormetra.Segments.Domain.ValueObjects.Vector3D(1,0,0):direction.Normalize();
// Width runs along BasisNormal(run, normal), so it lies across the run. Flip reverses its side,
// and offset moves the base opposite that signed side.
var basel=TranslateAlongDirection(origin,unit,setback);var vs=(flip?-1:1);var u=BasisNormal(unit,normal).Scale(vs);if(System.Math.Abs(offset)>0){basel=basel.Translate((u.IsZeroLength?new Lormetra.Segments.Domain.ValueObjects.Vector3D(0,1,0):u.Normalize()).Scale(-offset));}
// Corners walk the outline in order. Example: origin at 0, direction +X, normal +Z, length 4,
// width 1 gives (0,0,0), (4,0,0), (4,1,0), (0,1,0).
var a1=basel;var a2=basel.Translate(unit.Scale(length));var a3=a2.Translate(u.Scale(width));var a4=basel.Translate(u.Scale(width));return new[]{a1,a2,a3,a4};}
    /// <summary>
    /// The projection parameter is clamped to 0..1, so the result stays between the ends; a
    /// zero-length segment returns start. Example: (5,3,0) on (0,0,0)-(2,0,0) gives t=10/4=2.5,
    /// which is clamped to 1, giving (2,0,0).
    /// </summary>
    public static Lormetra.Segments.Domain.ValueObjects.Point3D ClosestPointOnSegment(Lormetra.Segments.Domain.ValueObjects.Point3D point,Lormetra.Segments.Domain.ValueObjects.Point3D start,Lormetra.Segments.Domain.ValueObjects.Point3D end)
        {var segmentVector=start.VectorTo(end);if(segmentVector.IsZeroLength)return start;var toPoint=start.VectorTo(point);var t=Clamp(toPoint.Dot(segmentVector)/segmentVector.Dot(segmentVector),0,1);return start.Translate(segmentVector.Scale(t));}
    public static double DistanceToSegment(Lormetra.Segments.Domain.ValueObjects.Point3D point,Lormetra.Segments.Domain.ValueObjects.Point3D start,Lormetra.Segments.Domain.ValueObjects.Point3D end)=>point.DistanceTo(ClosestPointOnSegment(point,start,end));
    /// <summary>
    /// Uses the absolute cosine, so opposite directions count as aligned; 10 degrees needs |cos| ≥
    /// about 0.985.
    /// </summary>
    public static bool IsWithinAngleTolerance(Lormetra.Segments.Domain.ValueObjects.Vector3D first,Lormetra.Segments.Domain.ValueObjects.Vector3D second,double toleranceDegrees)
        {var firstUnit=first.Normalize();var secondUnit=second.Normalize();var cos=System.Math.Cos(System.Math.PI/180*toleranceDegrees);return System.Math.Abs(firstUnit.Dot(secondUnit))>=cos;}
    /// <summary>
    /// Near-perpendicular test: 5 degrees allows |cos| up to about 0.087, which is an angle of 85
    /// to 95 degrees.
    /// </summary>
    public static bool IsWithinSineTolerance(Lormetra.Segments.Domain.ValueObjects.Vector3D first,Lormetra.Segments.Domain.ValueObjects.Vector3D second,double toleranceDegrees)
        {var firstUnit=first.Normalize();var secondUnit=second.Normalize();var sin=System.Math.Sin(System.Math.PI/180*toleranceDegrees);return System.Math.Abs(firstUnit.Dot(secondUnit))<=sin;}
    public static double AxisProjectionLength(Lormetra.Segments.Domain.ValueObjects.Point3D from,Lormetra.Segments.Domain.ValueObjects.Point3D to,Lormetra.Segments.Domain.ValueObjects.Vector3D axis)=>System.Math.Abs(from.VectorTo(to).Dot(axis.Normalize()));
    /// <summary>
    /// Keeps the first point of each cluster in input order. A point exactly toleranceFeet from a
    /// kept point is dropped.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> RemoveNearDuplicatePoints(System.Collections.Generic.IReadOnlyList<Lormetra.Segments.Domain.ValueObjects.Point3D> points,double toleranceFeet)
        {if(points==null)throw new System.ArgumentNullException(nameof(points));
var result=new System.Collections.Generic.List<Lormetra.Segments.Domain.ValueObjects.Point3D>();
foreach(var point in points)
{if(result.All(other=>other.DistanceTo(point)>toleranceFeet))result.Add(point);}
 return result;}
  /// <summary>
  /// Example: (3,4,0) with axis +X gives (0,4,0).
  /// </summary>
  public static Lormetra.Segments.Domain.ValueObjects.Vector3D PerpendicularComponent(Lormetra.Segments.Domain.ValueObjects.Vector3D vector,Lormetra.Segments.Domain.ValueObjects.Vector3D axis)
      {var unit=axis.Normalize();var projection=unit.Scale(vector.Dot(unit));return new Lormetra.Segments.Domain.ValueObjects.Vector3D(vector.X-projection.X,vector.Y-projection.Y,vector.Z-projection.Z);}
  /// <summary>
  /// Example: linePoint at the origin, axis +X and point (5,2,0) give (0,2,0).
  /// </summary>
  public static Lormetra.Segments.Domain.ValueObjects.Point3D ProjectPointOntoLine(Lormetra.Segments.Domain.ValueObjects.Point3D point,Lormetra.Segments.Domain.ValueObjects.Point3D linePoint,Lormetra.Segments.Domain.ValueObjects.Vector3D axis)
      =>linePoint.Translate(PerpendicularComponent(linePoint.VectorTo(point),axis));
  /// <summary>
  /// Separation along the axis only: points at x=1 and x=4 give 3 whatever their Y. A zero axis
  /// falls back to plain distance.
  /// </summary>
  public static double ProjectedSeparation(Lormetra.Segments.Domain.ValueObjects.Point3D first,Lormetra.Segments.Domain.ValueObjects.Point3D axisStart,Lormetra.Segments.Domain.ValueObjects.Point3D axisEnd,Lormetra.Segments.Domain.ValueObjects.Point3D second)
      {var axis=axisStart.VectorTo(axisEnd);if(axis.IsZeroLength)return first.DistanceTo(second);
var unit=axis.Normalize();var start=axisStart.VectorTo(first).Dot(unit);var end=axisStart.VectorTo(second).Dot(unit);return System.Math.Abs(start-end);}
  /// <summary>
  /// Either direction counts, and a zero-length segment is never aligned.
  /// </summary>
  public static bool AreSegmentsAligned(Lormetra.Segments.Domain.ValueObjects.Point3D firstStart,Lormetra.Segments.Domain.ValueObjects.Point3D firstEnd,Lormetra.Segments.Domain.ValueObjects.Point3D secondStart,Lormetra.Segments.Domain.ValueObjects.Point3D secondEnd,double toleranceDegrees)
      {var l1=firstStart.VectorTo(firstEnd);var l2=secondStart.VectorTo(secondEnd);if(l1.IsZeroLength||l2.IsZeroLength)return false;return IsWithinAngleTolerance(l1,l2,toleranceDegrees)||IsWithinAngleTolerance(l1,l2.Negate(),toleranceDegrees);}
  public static bool IsWithinEndpointReach(Lormetra.Segments.Domain.ValueObjects.Point3D point,global::Model.Segment segment,double tolerance)
      =>point.DistanceTo(segment.Start())<=tolerance||point.DistanceTo(segment.End())<=tolerance;
  /// <summary>
  /// Within Offset of the endpoint passes even with no run. Otherwise the endpoint must lie within
  /// Pitch of one end of the run, and the along-run separation must not exceed Depth.
  /// </summary>
  public static bool IsWithinSectorReach(Lormetra.Segments.Domain.ValueObjects.Point3D point,Lormetra.Segments.Domain.ValueObjects.Point3D endpoint,global::Model.ProfileParameters parameters,System.Nullable<global::Model.Segment> segmentRun)
      {if(point.DistanceTo(endpoint)<=parameters.Offset())return true;if(!segmentRun.HasValue)return false;var segment=segmentRun.Value;if(!IsWithinEndpointReach(endpoint,segment,parameters.Pitch()))return false;return ProjectedSeparation(point,segment.Start(),segment.End(),endpoint)<=parameters.Depth();}
    /// <summary>
    /// Applies the same run conditions as IsWithinSectorReach and takes the smaller distance.
    /// Example: endpoint distance 5 and separation 2 give 2.
    /// </summary>
    public static double DistanceToSector(Lormetra.Segments.Domain.ValueObjects.Point3D point,Lormetra.Segments.Domain.ValueObjects.Point3D endpoint,global::Model.ProfileParameters parameters,System.Nullable<global::Model.Segment> segmentRun)
        {var endpointDistance=point.DistanceTo(endpoint);if(!segmentRun.HasValue)return endpointDistance;var segment=segmentRun.Value;if(!IsWithinEndpointReach(endpoint,segment,parameters.Pitch()))return endpointDistance;var segmentRunDistance=ProjectedSeparation(point,segment.Start(),segment.End(),endpoint);return System.Math.Min(endpointDistance,segmentRunDistance);}
  /// <summary>
  /// Returns 1 when the direction points straight at the target around the axis, and 0 when the
  /// target lies on the axis.
  /// </summary>
  public static double CosineAlongAxis(Lormetra.Segments.Domain.ValueObjects.Point3D from,Lormetra.Segments.Domain.ValueObjects.Point3D to,Lormetra.Segments.Domain.ValueObjects.Vector3D axis,Lormetra.Segments.Domain.ValueObjects.Vector3D direction)
      {var centered=PerpendicularComponent(from.VectorTo(to),axis);return centered.IsZeroLength?0:centered.Normalize().Dot(direction.Normalize());}
  /// <summary>
  /// Gives degrees from -180 to 180, signed by the right-hand rule about the axis; X to Y about Z
  /// gives 90, and about -Z gives -90.
  /// </summary>
  public static double SignedAngleAround(Lormetra.Segments.Domain.ValueObjects.Vector3D from,Lormetra.Segments.Domain.ValueObjects.Vector3D to,Lormetra.Segments.Domain.ValueObjects.Vector3D axis)
      {var fromUnit=from.Normalize();var toUnit=to.Normalize();var cross=fromUnit.Cross(toUnit);var sin=cross.Dot(axis.Normalize());var cos=fromUnit.Dot(toUnit);return System.Math.Atan2(sin,cos)*(180/System.Math.PI);}
  /// <summary>
  /// Starts from the first anchor and replaces the best only with a candidate that beats it by more
  /// than the threshold. In a near tie, preferred-axis alignment decides first and segment
  /// alignment second. An empty list throws.
  /// </summary>
  public static global::Model.Anchor SelectBestSector(Lormetra.Segments.Domain.ValueObjects.Point3D from,Lormetra.Segments.Domain.ValueObjects.Point3D to,Lormetra.Segments.Domain.ValueObjects.Vector3D axis,System.Collections.Generic.IReadOnlyList<global::Model.Anchor> anchors,System.Nullable<global::Model.Segment> segment,double toleranceDegrees,System.Nullable<Lormetra.Segments.Domain.ValueObjects.Vector3D> preferredAxis=null)
      {if(anchors.Count==0)throw new System.ArgumentException("At least one sector is required.",nameof(anchors));
var best=anchors[0];var bestDot=CosineAlongAxis(from,to,axis,best.Direction());var bestAlignedWithSegment=IsAnchorAlignedWithSegment(best,segment,toleranceDegrees);var bestAlignedWithAxis=IsAlignedWithAxis(best.Direction(),preferredAxis,toleranceDegrees);
for(var i=1;i<anchors.Count;i++)
{var sector=anchors[i];var projected=CosineAlongAxis(from,to,axis,sector.Direction());var alignedWithSegment=IsAnchorAlignedWithSegment(sector,segment,toleranceDegrees);var alignedWithAxis=IsAlignedWithAxis(sector.Direction(),preferredAxis,toleranceDegrees);if(projected>bestDot+SectorAmbiguityThreshold){best=sector;bestDot=projected;bestAlignedWithSegment=alignedWithSegment;bestAlignedWithAxis=alignedWithAxis;continue;}
// Example: a best of 0.80 aligned with the preferred axis keeps its place over an unaligned 0.90,
// since 0.90 is inside the band.
if(System.Math.Abs(projected-bestDot)<=SectorAmbiguityThreshold)
{if(alignedWithAxis&&!bestAlignedWithAxis){best=sector;bestDot=projected;bestAlignedWithSegment=alignedWithSegment;bestAlignedWithAxis=alignedWithAxis;continue;}
if(bestAlignedWithAxis&&!alignedWithAxis)continue;
if(alignedWithAxis==bestAlignedWithAxis&&alignedWithSegment&&!bestAlignedWithSegment){best=sector;bestDot=projected;bestAlignedWithSegment=alignedWithSegment;bestAlignedWithAxis=alignedWithAxis;continue;}
if(bestAlignedWithSegment&&!alignedWithSegment)continue;}
// Candidates below the band fail both tests. So in practice this line only lets a near-tie
// candidate with equal flags win by a cosine gain over 1e-6, and an earlier anchor keeps exact
// ties.
if((projected>bestDot+1e-6)||(System.Math.Abs(projected-bestDot)<=1e-6&&alignedWithSegment&&!bestAlignedWithSegment))
{best=sector;bestDot=projected;bestAlignedWithSegment=alignedWithSegment;bestAlignedWithAxis=alignedWithAxis;}}
 return best;}
  public static bool IsAlignedWithSegment(Lormetra.Segments.Domain.ValueObjects.Vector3D direction,global::Model.Segment segment,double toleranceDegrees)
      {var axis=segment.Start().VectorTo(segment.End());if(axis.IsZeroLength)return false;return IsWithinAngleTolerance(direction,axis,toleranceDegrees)||IsWithinAngleTolerance(direction,axis.Negate(),toleranceDegrees);}
  /// <summary>
  /// With no preferred axis or a zero one, every anchor gets false, so the axis tie-break never
  /// decides.
  /// </summary>
  static bool IsAlignedWithAxis(Lormetra.Segments.Domain.ValueObjects.Vector3D direction,System.Nullable<Lormetra.Segments.Domain.ValueObjects.Vector3D> preferredAxis,double toleranceDegrees)
      {var empty=!preferredAxis.HasValue||preferredAxis.Value.IsZeroLength;if(empty)return false;var axis=preferredAxis.Value;return IsWithinAngleTolerance(direction,axis,toleranceDegrees)||IsWithinAngleTolerance(direction,axis.Negate(),toleranceDegrees);}
  /// <summary>
  /// The target passes when it lies on the sweep's side (either side for a near-zero sweep) at
  /// least half the sweep plus half the clearance from reference. Example: sweep 60 and clearance
  /// 20 need 40 degrees; a target on the axis fails.
  /// </summary>
  public static bool IsWithinSweepClearance(Lormetra.Segments.Domain.ValueObjects.Point3D from,Lormetra.Segments.Domain.ValueObjects.Point3D to,Lormetra.Segments.Domain.ValueObjects.Vector3D axis,Lormetra.Segments.Domain.ValueObjects.Vector3D reference,Lormetra.Segments.Domain.ValueObjects.Vector3D sweep,double clearanceDegrees)
      {var centered=PerpendicularComponent(from.VectorTo(to),axis);if(centered.IsZeroLength)return false;var plane=SignedAngleAround(reference,centered,axis);var inPlane=SignedAngleAround(reference,sweep,axis)/2;var requiredPlane=System.Math.Abs(inPlane)+(clearanceDegrees/2);if(System.Math.Sign(plane)!=System.Math.Sign(inPlane)&&System.Math.Abs(inPlane)>1e-6)return false;return System.Math.Abs(plane)>=requiredPlane;}
  /// <summary>
  /// Compares the segment's line with the anchor's start-end line in either direction; it is false
  /// without a segment.
  /// </summary>
  static bool IsAnchorAlignedWithSegment(global::Model.Anchor anchor,System.Nullable<global::Model.Segment> segment,double toleranceDegrees)
      =>segment.HasValue&&AreSegmentsAligned(segment.Value.Start(),segment.Value.End(),anchor.Start(),anchor.End(),toleranceDegrees);
      /// <summary>
      /// The normalized vector is flipped only when its dot with the reference is negative.
      /// </summary>
      public static Lormetra.Segments.Domain.ValueObjects.Vector3D AlignToSameHemisphere(Lormetra.Segments.Domain.ValueObjects.Vector3D vector,Lormetra.Segments.Domain.ValueObjects.Vector3D reference)
          {var primary=vector.Normalize();var secondary=reference.Normalize();return primary.Dot(secondary)<0?primary.Negate():primary;}
       static double Clamp(double value,double min,double max)=>System.Math.Max(min,System.Math.Min(max,value));}
    }
