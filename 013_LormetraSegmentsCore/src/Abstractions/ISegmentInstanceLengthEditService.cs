/*
 * Declares a length scope enum and a length edit on one segment given in feet, with a group source
 * length; the matching-group flag defaults to true.
 */
using System;

namespace Lormetra.Segments.Core.Abstractions
{
    public enum LengthEditScope
    {
        DefaultOnly,
        AllInstances,
        LengthGroup,
        SingleInstance
    }

    public interface ISegmentInstanceLengthEditService
    {
        int UpdateLength(
            Guid segmentId,
            double newLengthFeet,
            double groupSourceLengthFeet,
            bool applyToMatchingGroup = true);
    }
}
