/*
 * Builds a copy of a segment whose length, color and code, and image path come from a profile
 * unless the matching keep flag is set.
 */
using System;
using Model;
namespace App.Segments
{public static class DefinitionApplier
    {public static Segment2 ApplyDefinition(Segment2 segment,SegmentProfile definition,bool keepLength,bool keepColor,bool keepDescription=false)
        {if(segment==null)throw new ArgumentNullException(nameof(segment));
// A null profile keeps the segment's own length and skips the later steps.
double length=keepLength||definition==null?segment.Length():definition.Size().Length;
Segment2 result=segment.WithLength(length);
if(definition!=null&&!keepColor)result=result.WithColorAndCode(definition.RalCode(),definition.PaintColor());
if(definition!=null&&!keepDescription)result=result.WithImagePath(definition.Description);return result;}
   }}
