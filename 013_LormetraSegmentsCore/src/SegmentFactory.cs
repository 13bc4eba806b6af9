using System;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Core;

/// <summary>
/// Creates <see cref="Segment"/> instances from catalog <see cref="SegmentDefinition"/> metadata.
/// </summary>
public sealed class SegmentFactory : ISegmentFactory
{
    /// <inheritdoc />
    public Segment Create(SegmentCreationRequest request, SegmentDefinition definition)
    {
        // Both arguments are required; a null request or definition fails here rather than
        // producing a half-built segment.
        if (request is null) throw new ArgumentNullException(nameof(request));
        if (definition is null) throw new ArgumentNullException(nameof(definition));

        // Length, paint and image are copied from the catalog definition, while placement geometry
        // comes from the request; a null creation time stamps the current UTC time.
        return new Segment(
            Guid.NewGuid(),
            request.DefinitionId,
            request.StartPoint,
            request.Direction,
            request.Normal,
            definition.Dimensions.Length,
            request.IsWidthMirrored,
            request.Overlap,
            createdAtUtc: null,
            ralCode: definition.RalCode,
            constructionColor: definition.ConstructionColor,
            sideOffset: request.SideOffset,
            imagePath: definition.ImagePath);
    }
}
