/*
 * Pairs a required definition identifier with an optional plate identifier, rejecting an empty
 * definition identifier at construction.
 */
using System;

namespace Lormetra.Segments.Core.Abstractions;

public sealed class CatalogSelectionTarget
{
    public CatalogSelectionTarget(Guid definitionId, Domain.ValueObjects.PlateId? plateId = null)
    {
        if (definitionId == Guid.Empty) throw new ArgumentException("DefinitionId cannot be empty.", nameof(definitionId));
        DefinitionId = definitionId;
        PlateId = plateId;
    }

    public Guid DefinitionId { get; }

    /// <summary>
    /// Null when the caller passes no plate identifier.
    /// </summary>
    public Domain.ValueObjects.PlateId? PlateId { get; }
}
