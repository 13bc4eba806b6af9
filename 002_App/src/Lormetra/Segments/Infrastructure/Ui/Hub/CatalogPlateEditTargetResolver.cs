/*
 * Picks which segments a Type Catalog plate edit applies to and captures their shared baseline
 * values. Resolve tries the Revit selection first and falls back to the selected catalog row only
 * when nothing selected resolves to a target. Both paths end in BuildTarget, which reads length
 * and width from the first segment. It reports overlap and side offset only when every segment
 * agrees within a tolerance. BuildFromSegment and BuildFromSegments let callers build a target
 * directly from known segment ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.FaceCorners;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using App.Updates;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.UI.ViewModels;
using Serilog;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>
/// Resolves the single plate/segment group that the Type Catalog plate edit should move.
/// </summary>
internal static class CatalogPlateEditTargetResolver
{
    /// <summary>
    /// Tolerance in feet used for both the overlap and the side offset comparison; a difference
    /// above it makes that baseline null.
    /// </summary>
    private const double OverlapToleranceFeet = 1e-9;

    /// <summary>
    /// Unlike the length resolver, any Revit selection that yields a target wins outright, even
    /// when it does not belong to the selected row.
    /// </summary>
    public static CatalogPlateEditTarget? Resolve(
        Document document,
        UIDocument uiDocument,
        TypeCatalogRowViewModel? catalogRow,
        ElementLinker link,
        ISegmentRepository segmentRepository,
        ISegmentDefinitionRepository definitionRepository,
        ILogger? logger = null)
    {
        var fromRevit = TryResolveFromRevitSelection(
            document, uiDocument, link, segmentRepository, definitionRepository);
        if (fromRevit is not null)
        {
            LogResolved(logger, fromRevit, "revit");
            return fromRevit;
        }

        var fromRow = TryResolveFromCatalogRow(
            document, catalogRow, link, segmentRepository, definitionRepository);
        if (fromRow is not null)
        {
            LogResolved(logger, fromRow, "catalogRow");
        }

        return fromRow;
    }

    /// <summary>
    /// Wraps a single id so it follows the same lookup as a multi-segment selection.
    /// </summary>
    public static CatalogPlateEditTarget? BuildFromSegment(
        Document document,
        Guid segmentId,
        ElementLinker link,
        ISegmentRepository segmentRepository,
        ISegmentDefinitionRepository definitionRepository)
    {
        return BuildFromSegments(
            document,
            new[] { segmentId },
            link,
            segmentRepository,
            definitionRepository);
    }

    /// <summary>
    /// Ids missing from the repository are dropped. The definition comes from the first found
    /// segment, and null is returned when no segment is found or that definition is missing.
    /// </summary>
    public static CatalogPlateEditTarget? BuildFromSegments(
        Document document,
        IReadOnlyList<Guid> selectedSegmentIds,
        ElementLinker link,
        ISegmentRepository segmentRepository,
        ISegmentDefinitionRepository definitionRepository)
    {
        if (selectedSegmentIds is null || selectedSegmentIds.Count == 0)
        {
            return null;
        }

        var segments = new List<Segment>(selectedSegmentIds.Count);
        foreach (var id in selectedSegmentIds)
        {
            var segment = segmentRepository.FindById(id);
            if (segment is not null)
            {
                segments.Add(segment);
            }
        }

        if (segments.Count == 0)
        {
            return null;
        }

        var definition = definitionRepository.FindById(segments[0].DefinitionId);
        if (definition is null)
        {
            return null;
        }

        // Only the first segment's plate is searched; when none links to it, the target gets an
        // empty plate list and so a null source plate.
        var plateId = TryFindPlateId(document, segments[0].Id, link);
        return BuildTarget(
            definition,
            segments,
            plateId is null
                ? Array.Empty<Domain.ValueObjects.PlateId>()
                : new[] { plateId.Value });
    }

    /// <summary>
    /// Returns null for an empty Revit selection; otherwise it hands the selected segment ids to
    /// BuildFromSegments.
    /// </summary>
    private static CatalogPlateEditTarget? TryResolveFromRevitSelection(
        Document document,
        UIDocument uiDocument,
        ElementLinker link,
        ISegmentRepository segmentRepository,
        ISegmentDefinitionRepository definitionRepository)
    {
        var selectedViaLink = RevitSelection.GetSelectedSegmentIds(uiDocument, link);
        if (selectedViaLink.Count == 0)
        {
            return null;
        }

        return BuildFromSegments(
            document,
            selectedViaLink,
            link,
            segmentRepository,
            definitionRepository);
    }

    /// <summary>
    /// Builds a target from the row's plates, or from its segment ids when no plate maps to a
    /// segment, and keeps only segments of the row's definition.
    /// </summary>
    private static CatalogPlateEditTarget? TryResolveFromCatalogRow(
        Document document,
        TypeCatalogRowViewModel? catalogRow,
        ElementLinker link,
        ISegmentRepository segmentRepository,
        ISegmentDefinitionRepository definitionRepository)
    {
        // A null row, or a row without a definition id, returns null.
        if (catalogRow?.DefinitionId is not { } definitionId)
        {
            return null;
        }

        // Schedule group type rows are allowed here.
        if (catalogRow.Kind is not (
            TypeCatalogRowKind.ScheduleGroupType
            or TypeCatalogRowKind.ExcludedType
            or TypeCatalogRowKind.Type
            or TypeCatalogRowKind.TypeVariant))
        {
            return null;
        }

        // Reuses the length resolver's plate-to-segment mapping, so both edits resolve rows the
        // same way.
        var segmentIds = CatalogLengthEditTargetResolver.ResolveSegmentIdsFromPlates(
            document,
            catalogRow.SelectablePlateIds,
            link);

        if (segmentIds.Count == 0 && catalogRow.SelectableSegmentIds.Count > 0)
        {
            segmentIds = catalogRow.SelectableSegmentIds.ToList();
        }

        if (segmentIds.Count == 0)
        {
            return null;
        }

        var definition = definitionRepository.FindById(definitionId);
        if (definition is null)
        {
            return null;
        }

        var segments = new List<Segment>(segmentIds.Count);
        foreach (var id in segmentIds)
        {
            var segment = segmentRepository.FindById(id);
            // Segments of another definition are left out, so a row listing mixed ids still yields
            // one definition's group.
            if (segment is not null && segment.DefinitionId == definitionId)
            {
                segments.Add(segment);
            }
        }

        if (segments.Count == 0)
        {
            return null;
        }

        // Example: a row with plates P1 and P2 uses P1, while a row with no plates scans for the
        // first segment's DirectShape.
        var plateId = catalogRow.SelectablePlateIds.Count > 0
            ? catalogRow.SelectablePlateIds[0]
            : TryFindPlateId(document, segments[0].Id, link);

        // plateId is null only when the row has no plates and the scan failed, so the empty
        // SelectablePlateIds list is passed and the target's plate ends up null.
        return BuildTarget(
            definition,
            segments,
            plateId is null
                ? catalogRow.SelectablePlateIds
                : new[] { plateId.Value });
    }

    /// <summary>
    /// Callers pass at least one segment; segments[0] supplies the current length and width.
    /// </summary>
    private static CatalogPlateEditTarget BuildTarget(
        SegmentDefinition definition,
        IReadOnlyList<Segment> segments,
        IReadOnlyList<Domain.ValueObjects.PlateId> plateIds)
    {
        double currentLength = SegmentEffectiveLength.Resolve(segments[0], definition);
        double currentWidth = SegmentEffectiveLength.ResolveDimensions(segments[0], definition).Width;

        // A null baseline means the group has mixed values.
        double? baselineOverlap = ResolveBaselineOverlap(segments);
        double? baselineSideOffset = ResolveBaselineSideOffset(segments);

        Domain.ValueObjects.PlateId? plateId = plateIds.Count > 0 ? plateIds[0] : null;

        return new CatalogPlateEditTarget(
            definition.Id,
            definition.Mark,
            currentLength,
            currentWidth,
            baselineOverlap,
            baselineSideOffset,
            segments.Select(s => s.Id).ToList(),
            plateId);
    }

    /// <summary>
    /// Returns the overlap shared by all segments, or null when any differs from the first by more
    /// than the tolerance. Example: 0.5, 0.5 and 0.5000001 feet differ by 1e-7, which is above
    /// 1e-9, so the result is null. An empty list returns 0.
    /// </summary>
    private static double? ResolveBaselineOverlap(IReadOnlyList<Segment> segments)
    {
        if (segments.Count == 0)
        {
            return 0;
        }

        double first = segments[0].Overlap;
        for (var i = 1; i < segments.Count; i++)
        {
            if (Math.Abs(segments[i].Overlap - first) > OverlapToleranceFeet)
            {
                return null;
            }
        }

        return first;
    }

    /// <summary>
    /// Applies the same rule as the overlap to the side offset, with the same tolerance.
    /// </summary>
    private static double? ResolveBaselineSideOffset(IReadOnlyList<Segment> segments)
    {
        if (segments.Count == 0)
        {
            return 0;
        }

        double first = segments[0].SideOffset;
        for (var i = 1; i < segments.Count; i++)
        {
            if (Math.Abs(segments[i].SideOffset - first) > OverlapToleranceFeet)
            {
                return null;
            }
        }

        return first;
    }

    /// <summary>
    /// Linear scan over non-type DirectShapes that returns the first whose linked segment id
    /// matches, or null.
    /// </summary>
    private static Domain.ValueObjects.PlateId? TryFindPlateId(
        Document document,
        Guid segmentId,
        ElementLinker link)
    {
        foreach (var element in new FilteredElementCollector(document)
                     .OfClass(typeof(DirectShape))
                     .WhereElementIsNotElementType())
        {
            var linkedSegmentId = link.GetSegmentId(element);
            if (linkedSegmentId.HasValue && linkedSegmentId.Value == segmentId)
            {
                return new Domain.ValueObjects.PlateId(element.Id.Value);
            }
        }

        return null;
    }

    private static void LogResolved(
        ILogger? logger,
        CatalogPlateEditTarget target,
        string source)
    {
        // Nothing is logged without a logger.
        if (logger is null)
        {
            return;
        }

        logger.Debug(
            "Plate edit target for '{Mark}' via {Source}: plate={PlateId}, segments=[{Segments}], overlap={Overlap}, sideOffset={SideOffset}",
            target.Mark,
            source,
            target.SourcePlateId?.Value,
            string.Join(", ", target.SegmentIds),
            target.BaselineOverlapFeet,
            target.BaselineSideOffsetFeet);
    }
}
