/*
 * Picks which segments a Type Catalog length edit applies to, for definitions whose effective
 * length mode is Unique. Resolve builds two candidate targets, one from the selected catalog row
 * and one from the current Revit selection. It prefers the Revit one only when all of its segments
 * also belong to the row. Each candidate takes its first segment as the anchor that supplies the
 * baseline length, RAL code, construction color and image. It finds a plate id either from the row
 * or by scanning DirectShape elements through the element link.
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
using Lormetra.Segments.Domain.ValueObjects;
using Lormetra.Segments.UI.ViewModels;
using Serilog;

namespace Lormetra.Segments.Infrastructure.Ui.Hub;

/// <summary>
/// Resolves the single plate/segment that the Type Catalog length edit should move.
/// </summary>
internal static class CatalogLengthEditTargetResolver
{
    /// <summary>
    /// Returns null when neither source yields a target. Example: the row holds segments A, B and
    /// C; a Revit selection of B gives B alone (logged as revit-in-row), while a selection of B and
    /// D falls back to the row's A, B and C.
    /// </summary>
    public static CatalogLengthEditTarget? Resolve(
        Document document,
        UIDocument uiDocument,
        SegmentDefinition definition,
        LengthInheritanceMode effectiveMode,
        TypeCatalogRowViewModel? catalogRow,
        ElementLinker link,
        ISegmentRepository segmentRepository,
        ILogger? logger = null)
    {
        // Only Unique length editing has a single target; every other effective mode returns null
        // before any lookup.
        if (effectiveMode != LengthInheritanceMode.Unique)
        {
            return null;
        }

        // The effective mode can differ from the stored one, so a copy carrying the effective mode
        // is handed to the effective-value resolvers; the stored definition is reused when the two
        // already match.
        var profileDefinition = effectiveMode == definition.LengthInheritanceMode
            ? definition
            : definition.With(lengthInheritanceMode: effectiveMode);

        var fromRow = TryResolveFromCatalogRow(
            document, profileDefinition, catalogRow, link, segmentRepository);
        // Both candidates are built before they are compared, so the Revit selection is read even
        // when a row target exists.
        var fromRevit = TryResolveFromRevitSelection(
            document, uiDocument, profileDefinition, link, segmentRepository);

        if (fromRow is not null)
        {
            // A Revit selection that is narrower than the row, or equal to it, wins so the edit
            // follows what was picked in the model.
            if (fromRevit is not null && IsSubset(fromRevit.SegmentIds, fromRow.SegmentIds))
            {
                LogResolved(logger, definition, fromRevit, "revit-in-row");
                return fromRevit;
            }

            LogResolved(logger, definition, fromRow, "catalogRow");
            return fromRow;
        }

        if (fromRevit is not null)
        {
            LogResolved(logger, definition, fromRevit, "revit");
            return fromRevit;
        }

        return null;
    }

    /// <summary>
    /// Builds a target from the Revit selection, keeping only segments of this definition; returns
    /// null when nothing selected matches or when the first match is no longer in the repository.
    /// </summary>
    private static CatalogLengthEditTarget? TryResolveFromRevitSelection(
        Document document,
        UIDocument uiDocument,
        SegmentDefinition definition,
        ElementLinker link,
        ISegmentRepository segmentRepository)
    {
        var selectedViaLink = RevitSelection.GetSelectedSegmentIds(uiDocument, link);
        if (selectedViaLink.Count == 0)
        {
            return null;
        }

        var selectedForDefinition = UniqueLengthEditTargetFilter.FilterToDefinition(
            selectedViaLink,
            definition.Id,
            segmentRepository.FindById);
        if (selectedForDefinition.Count == 0)
        {
            return null;
        }

        // The first filtered id is the anchor, and its values stand for the whole group.
        var anchor = segmentRepository.FindById(selectedForDefinition[0]);
        if (anchor is null)
        {
            return null;
        }

        // May be null when no DirectShape links to the anchor.
        PlateId? plateId = TryFindPlateId(document, anchor.Id, link);
        var length = SegmentEffectiveLength.Resolve(anchor, definition);
        var ralCode = SegmentEffectiveRal.Resolve(anchor, definition);
        var color = SegmentEffectiveConstructionColor.Resolve(anchor, definition);
        var baselineImage = ResolveBaselineImage(
            document, anchor, definition, plateId, selectedForDefinition, segmentRepository);

        return new CatalogLengthEditTarget(
            length,
            ralCode,
            color,
            selectedForDefinition,
            plateId,
            baselineImage);
    }

    /// <summary>
    /// Builds a target from the catalog row's plates or segments; a null row, or a row for another
    /// definition, fails the id check and returns null.
    /// </summary>
    private static CatalogLengthEditTarget? TryResolveFromCatalogRow(
        Document document,
        SegmentDefinition definition,
        TypeCatalogRowViewModel? catalogRow,
        ElementLinker link,
        ISegmentRepository segmentRepository)
    {
        if (catalogRow?.DefinitionId != definition.Id)
        {
            return null;
        }

        if (catalogRow.Kind == TypeCatalogRowKind.TypeParent)
        {
            return null;
        }

        // Only these four row kinds carry selectable members; a type parent row and any other kind
        // return null.
        if (catalogRow.Kind is not (TypeCatalogRowKind.ScheduleGroupType
            or TypeCatalogRowKind.ExcludedType
            or TypeCatalogRowKind.Type
            or TypeCatalogRowKind.TypeVariant))
        {
            return null;
        }

        // Plate ids are tried first, and the row's own segment ids are used only when no plate
        // maps to a segment, for example when every listed plate element has been deleted.
        var segmentIds = ResolveSegmentIdsFromPlates(document, catalogRow.SelectablePlateIds, link);
        if (segmentIds.Count == 0 && catalogRow.SelectableSegmentIds.Count > 0)
        {
            segmentIds = catalogRow.SelectableSegmentIds.ToList();
        }

        if (segmentIds.Count == 0)
        {
            return null;
        }

        var anchor = segmentRepository.FindById(segmentIds[0]);
        if (anchor is null)
        {
            return null;
        }

        // The row's first plate becomes the source plate even if it did not map to a segment; the
        // DirectShape scan runs only for rows without plates.
        PlateId? plateId = catalogRow.SelectablePlateIds.Count > 0
            ? catalogRow.SelectablePlateIds[0]
            : TryFindPlateId(document, segmentIds[0], link);

        var length = SegmentEffectiveLength.Resolve(anchor, definition);
        var ralCode = SegmentEffectiveRal.Resolve(anchor, definition);
        var color = SegmentEffectiveConstructionColor.Resolve(anchor, definition);
        var baselineImage = ResolveBaselineImage(
            document, anchor, definition, plateId, segmentIds, segmentRepository);

        return new CatalogLengthEditTarget(
            length,
            ralCode,
            color,
            segmentIds,
            plateId,
            baselineImage);
    }

    /// <summary>Resolves segment ids from plate elements via the element link.</summary>
    public static IReadOnlyList<Guid> ResolveSegmentIdsFromPlates(
        Document document,
        IReadOnlyList<PlateId> plateIds,
        ElementLinker link)
    {
        // Also used by the plate edit resolver. Keeps plate order and any duplicates; plates whose
        // element is missing, is not linked or links to Guid.Empty are skipped, so the result can
        // be shorter than the input.
        if (plateIds.Count == 0)
        {
            return Array.Empty<Guid>();
        }

        var segmentIds = new List<Guid>(plateIds.Count);
        foreach (var plateId in plateIds)
        {
            var element = document.GetElement(new ElementId(plateId.Value));
            var segmentId = element is not null ? link.GetSegmentId(element) : null;
            if (segmentId.HasValue && segmentId.Value != Guid.Empty)
            {
                segmentIds.Add(segmentId.Value);
            }
        }

        return segmentIds;
    }

    /// <summary>
    /// Looks for an image in three steps: first the anchor's effective image, then each other group
    /// segment in list order, then the image element stored on the source plate. Returns null when
    /// all three fail.
    /// </summary>
    private static string? ResolveBaselineImage(
        Document document,
        Segment segment,
        SegmentDefinition definition,
        PlateId? plateId,
        IReadOnlyList<Guid> groupSegmentIds,
        ISegmentRepository segmentRepository)
    {
        var imagePath = SegmentEffectiveImage.Resolve(segment, definition);
        if (imagePath is not null)
        {
            return imagePath;
        }

        foreach (var id in groupSegmentIds)
        {
            // The anchor was already checked above.
            if (id == segment.Id)
            {
                continue;
            }

            var other = segmentRepository.FindById(id);
            if (other is null)
            {
                continue;
            }

            var fromOther = SegmentEffectiveImage.Resolve(other, definition);
            if (fromOther is not null)
            {
                return fromOther;
            }
        }

        return TryReadImagePathFromPlate(document, plateId);
    }

    /// <summary>
    /// Reads the image element id that SegmentWriter stored on the plate and returns that
    /// ImageType's path. A missing plate, no stored id, InvalidElementId or a non-image element all
    /// give null.
    /// </summary>
    private static string? TryReadImagePathFromPlate(Document document, PlateId? plateId)
    {
        if (plateId is null)
        {
            return null;
        }

        // The first Value unwraps the nullable PlateId and the second is its element id number.
        var plateElement = document.GetElement(new ElementId(plateId.Value.Value));
        if (plateElement is null)
        {
            return null;
        }

        var segmentWriter = new SegmentWriter();
        if (!segmentWriter.TryReadImage(plateElement, out var imageElementId)
            || imageElementId == ElementId.InvalidElementId)
        {
            return null;
        }

        return (document.GetElement(imageElementId) as ImageType)?.Path;
    }

    /// <summary>
    /// An empty subset counts as not contained, so an empty Revit target never replaces the row
    /// target. The set is hashed once, which makes the check linear in both list sizes.
    /// </summary>
    private static bool IsSubset(IReadOnlyList<Guid> subset, IReadOnlyList<Guid> set)
    {
        if (subset.Count == 0)
        {
            return false;
        }

        var lookup = new HashSet<Guid>(set);
        foreach (var id in subset)
        {
            if (!lookup.Contains(id))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Scans every non-type DirectShape in the document and returns the first whose linked segment
    /// id matches. The cost grows with the element count, and null means no plate links to the
    /// segment.
    /// </summary>
    private static PlateId? TryFindPlateId(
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
                return new PlateId(element.Id.Value);
            }
        }

        return null;
    }

    private static void LogResolved(
        ILogger? logger,
        SegmentDefinition definition,
        CatalogLengthEditTarget target,
        string source)
    {
        // Logging is optional; without a logger nothing is written.
        if (logger is null)
        {
            return;
        }

        // The baseline length is printed with six decimals.
        logger.Debug(
            "Length edit target for '{Mark}' via {Source}: plate={PlateId}, segments=[{Segments}], baseline={Baseline:F6}",
            definition.Mark,
            source,
            target.SourcePlateId?.Value,
            string.Join(", ", target.SegmentIds),
            target.BaselineLengthFeet);
    }
}
