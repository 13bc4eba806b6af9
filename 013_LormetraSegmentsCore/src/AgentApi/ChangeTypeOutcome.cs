/*
 * Enumerates five outcomes for a type change, one of which asks for length confirmation.
 */
namespace Lormetra.Segments.Core.AgentApi
{
    public enum ChangeTypeOutcome
    {
        Ready,
        NotApplicable,
        TypeNotFound,
        SegmentNotFound,
        RequiresLengthConfirmation
    }
}
