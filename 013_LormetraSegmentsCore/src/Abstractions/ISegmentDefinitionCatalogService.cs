/*
 * Declares catalog access to segment definitions: listing entries, checking whether a mark is
 * unique, and deleting a definition by id.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;

namespace Lormetra.Segments.Core.Abstractions
{
    public interface ISegmentDefinitionCatalogService
    {
        IReadOnlyList<SegmentDefinitionCatalogEntry> GetEntries();
        bool IsMarkUnique(string mark, Guid? excludeDefinitionId = null);
        void Delete(Guid definitionId);
    }
}
