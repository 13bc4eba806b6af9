/*
 * Reports the outcome of a type change in one of two shapes. One is the shared Completed instance,
 * which has no confirmation. The other comes from RequiresLengthConfirmation and carries the
 * target definition and a preserved length in feet. The private constructor keeps these as the
 * only shapes, so RequiresConfirmation is true exactly when Confirmation is not null.
 */
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.Abstractions
{
    /// <summary>
    /// Describes the outcome of a requested item-family conversion.
    /// </summary>
    public sealed class SegmentInstanceTypeChangeResult
    {
        private SegmentInstanceTypeChangeResult(
            bool requiresConfirmation,
            SegmentInstanceTypeChangeConfirmation? confirmation)
        {
            RequiresConfirmation = requiresConfirmation;
            Confirmation = confirmation;
        }

        public bool RequiresConfirmation { get; }

        public SegmentInstanceTypeChangeConfirmation? Confirmation { get; }

        /// <summary>
        /// Created once, so every completed outcome returns the same object.
        /// </summary>
        public static SegmentInstanceTypeChangeResult Completed { get; } = new(false, null);

        public static SegmentInstanceTypeChangeResult RequiresLengthConfirmation(
            SegmentDefinition targetDefinition,
            double preservedLengthFeet) =>
            new(true, new SegmentInstanceTypeChangeConfirmation(targetDefinition, preservedLengthFeet));
    }

    /// <summary>
    /// Carries explicit user-facing details required before shortening a converted instance.
    /// </summary>
    public sealed class SegmentInstanceTypeChangeConfirmation
    {
        public SegmentInstanceTypeChangeConfirmation(
            SegmentDefinition targetDefinition,
            double preservedLengthFeet)
        {
            // A null target throws here, so a confirmation always holds a definition.
            TargetDefinition = targetDefinition ?? throw new System.ArgumentNullException(nameof(targetDefinition));
            PreservedLengthFeet = preservedLengthFeet;
        }

        public SegmentDefinition TargetDefinition { get; }

        public double PreservedLengthFeet { get; }
    }
}
