/*
 * Models the possible outcomes of synchronizing a segment's parameters as immutable records nested
 * in one abstract base, so a caller can pattern-match on the concrete case and read its payload.
 * Static factory methods build each case and return it typed as the base record, which keeps
 * construction in one place. NoOp is one shared instance, while every other case is created anew
 * on each call.
 */
using System;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core
{
    public abstract record SegmentParameterSyncAction
    {
        public sealed record NoOpAction : SegmentParameterSyncAction;

        public sealed record RevertAction(SegmentParameterSyncRevertReason Reason) : SegmentParameterSyncAction;

        public sealed record EditTypeAction(SegmentDefinitionEditRequest Request) : SegmentParameterSyncAction;

        public sealed record ChangeInstanceTypeAction(Guid TargetDefinitionId) : SegmentParameterSyncAction;

        /// <summary>
        /// Carries both the requested length and the group source's length, so a handler has both
        /// values side by side.
        /// </summary>
        public sealed record EditInstanceLengthAction(double NewLengthFeet, double GroupSourceLengthFeet) : SegmentParameterSyncAction;

        /// <summary>
        /// Each side of the color change is given twice: once as a RAL code string and once as a
        /// SegmentColor, for the new value and for the group source.
        /// </summary>
        public sealed record EditInstanceColorAction(string NewRalCode, SegmentColor NewConstructionColor, string GroupSourceRalCode, SegmentColor GroupSourceConstructionColor) : SegmentParameterSyncAction;

        /// <summary>
        /// The two flags record which of length and color the edit changed, since the record
        /// carries the new length and the new color values either way.
        /// </summary>
        public sealed record ConfirmSharedLengthOrColorEditAction(SegmentDefinitionEditRequest EntireTypeRequest, double NewLengthFeet, string NewRalCode, SegmentColor NewConstructionColor, bool LengthChanged, bool ColorChanged) : SegmentParameterSyncAction;

        /// <summary>
        /// Records compare by value, so a freshly made NoOpAction also equals this shared instance.
        /// </summary>
        public static readonly SegmentParameterSyncAction NoOp = new NoOpAction();

        public static SegmentParameterSyncAction Revert(SegmentParameterSyncRevertReason reason) => new RevertAction(reason);

        public static SegmentParameterSyncAction EditType(SegmentDefinitionEditRequest request) => new EditTypeAction(request);

        public static SegmentParameterSyncAction ChangeInstanceType(Guid targetDefinitionId) => new ChangeInstanceTypeAction(targetDefinitionId);

        public static SegmentParameterSyncAction EditInstanceLength(
            double newLengthFeet,
            double groupSourceLengthFeet) =>
            new EditInstanceLengthAction(newLengthFeet, groupSourceLengthFeet);

        public static SegmentParameterSyncAction EditInstanceColor(
            string newRalCode,
            SegmentColor newConstructionColor,
            string groupSourceRalCode,
            SegmentColor groupSourceConstructionColor) =>
            new EditInstanceColorAction(newRalCode, newConstructionColor, groupSourceRalCode, groupSourceConstructionColor);

        /// <summary>
        /// Passes every argument through unchanged, in the record's positional order, with no
        /// validation.
        /// </summary>
        public static SegmentParameterSyncAction ConfirmSharedLengthOrColorEdit(
            SegmentDefinitionEditRequest entireTypeRequest,
            double newLengthFeet,
            string newRalCode,
            SegmentColor newConstructionColor,
            bool lengthChanged,
            bool colorChanged) =>
            new ConfirmSharedLengthOrColorEditAction(
                entireTypeRequest,
                newLengthFeet,
                newRalCode,
                newConstructionColor,
                lengthChanged,
                colorChanged);

    }
}
