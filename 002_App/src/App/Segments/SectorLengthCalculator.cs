/*
 * Picks a sector length: the profile size in shared mode, then a length override from instance or
 * selection commands, then a resolved length when no segment matches, and otherwise the profile
 * size.
 */
using Model;
namespace App.Segments
{public static class SectorLengthCalculator
    {public static double ResolveSectorLength(SegmentProfile profile,InstanceMode mode,PlacementCommand command,System.Collections.Generic.IReadOnlyList<Segment2> segments)
        {if(mode==InstanceMode.Shared)return profile.Size().Length;
var scope=command.Scope();
double? requested=scope==SegmentScope.Instance||scope==SegmentScope.Selection?command.LengthOverride():null;
if(requested.HasValue)return requested.Value;
// Matching is tested against a copy of the profile set to unique sharing.
SegmentProfile effective=profile.Sharing()!=InstanceMode.Unique?profile.WithChanges(null,null,null,null,null,null,null,null,null,null,InstanceMode.Unique):profile;
if(segments.Count>0&&!SegmentMatching.HasMatch(segments,effective))return LengthResolver.ResolveLength(segments[0],effective);
return profile.Size().Length;}
   }}
