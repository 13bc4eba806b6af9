/*
 * Defines edit outcomes beside Ready and NotApplicable: type edits add TypeNotFound and
 * MarkAlreadyUsed, while instance edits add SegmentNotFound and RequiresUnique.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core.AgentApi
{
    public enum TypeEditOutcome
    {
        Ready,
        NotApplicable,
        TypeNotFound,
        MarkAlreadyUsed
    }

    public enum InstanceEditOutcome
    {
        Ready,
        NotApplicable,
        SegmentNotFound,
        RequiresUnique
    }
}
