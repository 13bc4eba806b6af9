/*
 * Creates a Segment2 with a new id from a changed segment and its profile, both of which must be
 * non-null.
 */
using System;
using Contracts;
using Model;
using Resources;

namespace Factories
{
    /// <summary>
    /// Creates a new segment from a changed segment and its profile.
    /// </summary>
    public sealed class SegmentCreator : FactoryBase
    {
        public Segment2 CreateSegment(ChangedSegment change, SegmentProfile profile)
        {
            if (change == null)
            {
                throw new ArgumentNullException(StringTable.eF());
            }

            if (profile == null)
            {
                throw new ArgumentNullException(StringTable.CachedText233());
            }

            // Matched to CopyWithStart's argument order, the change supplies owner, start,
            // direction, axis, lock flag, inset and taper, and the creation time is null. The
            // profile gives length, RalCode, PaintColor and Description.
            return new Segment2(
                Guid.NewGuid(),
                change.A(),
                change.a(),
                change.B(),
                change.b(),
                profile.Size.Length,
                change.C(),
                change.c(),
                null,
                profile.RalCode,
                profile.PaintColor,
                change.D(),
                profile.Description);
        }
    }
}
