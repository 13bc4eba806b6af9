/*
 * Declares persistence for segment definitions keyed by Guid: save one, list all, look one up by
 * id, and delete.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentDefinitionRepository
    {
        void Save(SegmentDefinition definition);
        IReadOnlyList<SegmentDefinition> GetAll();
        SegmentDefinition FindById(Guid id);
        void Delete(Guid id);
    }
}
