/*
 * Resolves what a catalog row's plate edit applies to, and checks proposed overlap and side offset
 * values against each target segment's size. Validation returns the first localized error it
 * finds, or null when every value fits.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Core;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using App.Updates;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Lormetra.Segments.Infrastructure.Ui.Hub;
using Lormetra.Segments.Localization;
using Lormetra.Segments.UI.ViewModels;
using Nice3point.Revit.Toolkit.External;

namespace Lormetra.Segments.Commands;

/// <summary>Resolves plate edit targets and validates segment plate offsets for the catalog plate edit dialog.</summary>
[Transaction(TransactionMode.Manual)]
public class EditSegmentPlateCommand : ExternalCommand
{
    public override void Execute()
    {
        var logger = Host.GetService<Serilog.ILogger>();
        logger.Information("Edit Segment Plate: use the Lormetra.Segments hub.");
    }

    public static CatalogPlateEditTarget TryBuildTarget(
        Document document,
        UIDocument uiDocument,
        TypeCatalogRowViewModel catalogRow)
    {
        var linker = Host.GetService<ElementLinker>();
        var instanceRepository = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document);
        var definitionRepository = Host.GetService<Func<Document, ISegmentDefinitionRepository>>().Invoke(document);
        return CatalogPlateEditTargetResolver.Resolve(
            document,
            uiDocument,
            catalogRow,
            linker,
            instanceRepository,
            definitionRepository,
            null);
    }

    /// <summary>
    /// Checks overlap only; passing null for the side offset skips that check.
    /// </summary>
    public static string ValidateOverlapForSegments(
        Document document,
        IReadOnlyList<Guid> segmentIds,
        double overlapFeet)
    {
        return ValidateOffsetsForSegments(document, segmentIds, overlapFeet, null);
    }

    /// <summary>
    /// Segments or types that cannot be found are skipped, and an empty id list returns null.
    /// Overlap must lie strictly between minus and plus the segment's length, and side offset
    /// strictly between minus and plus its width. Example: for a segment 2 ft long, overlap 1.5
    /// passes while 2 or -2 fails.
    /// </summary>
    public static string ValidateOffsetsForSegments(
        Document document,
        IReadOnlyList<Guid> segmentIds,
        double overlapFeet,
        double? sideOffsetFeet)
    {
        var strings = Host.GetService<ILocalizationService>().Current;
        var instanceRepository = Host.GetService<Func<Document, ISegmentRepository>>().Invoke(document);
        var definitionRepository = Host.GetService<Func<Document, ISegmentDefinitionRepository>>().Invoke(document);
        foreach (var segmentId in segmentIds)
        {
            var segment = instanceRepository.FindById(segmentId);
            if (segment is null)
            {
                continue;
            }

            var definition = definitionRepository.FindById(segment.DefinitionId);
            if (definition is null)
            {
                continue;
            }

            // Uses the dimensions resolved from this segment together with its type, not the
            // type's alone, so each target is checked against its own size.
            var dimensions = SegmentEffectiveLength.ResolveDimensions(segment, definition);
            if (overlapFeet <= -dimensions.Length || overlapFeet >= dimensions.Length)
            {
                return strings.ValidationOverlap;
            }

            if (sideOffsetFeet is { } side
                && (side <= -dimensions.Width || side >= dimensions.Width))
            {
                return strings.ValidationSideOffset;
            }
        }

        return null;
    }
}
