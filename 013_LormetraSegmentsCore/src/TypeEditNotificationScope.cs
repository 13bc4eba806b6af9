/*
 * Works out which instances a type edit reports as affected and how many: ResolveKind maps the
 * edit's flags to a notification kind, and ResolveAffectedCount turns that kind into a count.
 */
using System;
using Lormetra.Segments.Core.Abstractions;

namespace Lormetra.Segments.Core
{
    /// <summary>
    /// Pure resolution of Type Edit notification scope: which instances are affected by a definition change.
    /// </summary>
    public static class TypeEditNotificationScope
    {
        public static TypeEditNotificationKind ResolveKind(
            bool isUniqueLengthEnabled,
            LengthEditScope lengthEditScope,
            bool hasSharedTypeFieldChanges)
        {
            // Changes to shared type fields reach every instance, whatever the length scope.
            if (hasSharedTypeFieldChanges)
                return TypeEditNotificationKind.AllInstances;

            // With unique lengths off, the length scope is ignored and all instances are reported.
            if (!isUniqueLengthEnabled)
                return TypeEditNotificationKind.AllInstances;

            // Any scope not listed falls back to all instances.
            return lengthEditScope switch
            {
                LengthEditScope.DefaultOnly => TypeEditNotificationKind.DefaultOnly,
                LengthEditScope.SingleInstance => TypeEditNotificationKind.SingleInstance,
                LengthEditScope.LengthGroup => TypeEditNotificationKind.LengthGroup,
                _ => TypeEditNotificationKind.AllInstances
            };
        }

        /// <summary>
        /// Example: LengthGroup with no target count and 0 instances reports 1. DefaultOnly always
        /// reports 0, and a negative total is clamped to 0.
        /// </summary>
        public static int ResolveAffectedCount(
            TypeEditNotificationKind kind,
            int totalInstanceCount,
            int? targetSegmentCount) =>
            kind switch
            {
                TypeEditNotificationKind.SingleInstance => 1,
                TypeEditNotificationKind.LengthGroup => Math.Max(1, targetSegmentCount ?? totalInstanceCount),
                TypeEditNotificationKind.DefaultOnly => 0,
                _ => Math.Max(0, totalInstanceCount)
            };
    }
}
