/*
 * Defines why a schedule entry is skipped, and whether a schedule plan has anything to create.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.AgentApi
{
    public enum ScheduleSkipReason
    {
        AlreadyExists,
        NoIncludedPlates,
        UnknownGroup
    }

    public enum SchedulePlanOutcome
    {
        Ready,
        NothingToCreate
    }
}
