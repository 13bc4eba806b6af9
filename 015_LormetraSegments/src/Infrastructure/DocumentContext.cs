/*
 * Bundles the state of one Revit document. The constructor builds the two extensible-storage
 * repositories, the DirectShape renderer and an initially empty plate index once, and every caller
 * of this context shares them. The edit, creation, catalog and image services are built anew on
 * each call, but they all wrap these same repositories, renderer and logger, so their reads and
 * writes meet in one store. The linker and plate index fields are the instances handed to the
 * renderer, so rendering and index lookups work on the same objects; InvalidateAll clears only
 * that index.
 */
using System;
using App.FaceCorners;
using Autodesk.Revit.DB;
using DirectShapeImages;
using Lormetra.Segments.Application.Services;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using Lormetra.Segments.Core;
using Serilog;

namespace Lormetra.Segments.Infrastructure;

/// <summary>
/// The per-document service bundle the commands and MCP tools share: the repositories in the
/// document's extensible storage, the DirectShape renderer, the plate index and the application
/// services over them.
/// </summary>
public sealed class DocumentContext
{
    /// <summary>
    /// This single linker is shared by the renderer, the plate index build and the image updater.
    /// </summary>
    private readonly ElementLinker _linker = new();
    /// <summary>
    /// This is the same instance the renderer receives, so invalidating it also affects what the
    /// renderer's index holds.
    /// </summary>
    private readonly PlateIndex _plateIndex = new();

    public DocumentContext(Document document, ILogger logger)
    {
        Document = document ?? throw new ArgumentNullException(nameof(document));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        Segments = new ExtensibleStorageSegmentRepository(document);
        Definitions = new ExtensibleStorageSegmentDefinitionRepository(document);
        // The ViewDisplay is bound to the view that is active when this context is built, and it
        // is not updated when the active view changes later.
        Renderer = new DirectShapeSegmentWriter(document, _linker, new SharedParameterBinder(), new SegmentWriter(), _plateIndex,
            new ViewDisplay(document, document.ActiveView), Segments);
    }

    public Document Document { get; }
    public ILogger Logger { get; }
    public ISegmentRepository Segments { get; }
    public ISegmentDefinitionRepository Definitions { get; }
    public ISegmentRenderer Renderer { get; }

    /// <summary>
    /// Each call returns a new catalog service, but it sits over the shared repositories and
    /// renderer, so every instance sees the same data.
    /// </summary>
    public ISegmentDefinitionCatalogService GetRepository() => new SegmentDefinitionCatalogService(Definitions, Segments, Renderer, Logger);
    public ISegmentRepository GetSegmentStore() => Segments;
    public ISegmentDefinitionRepository GetProfileStore() => Definitions;

    /// <summary>The plate index, built from the document on first use.</summary>
    public PlateIndex GetPlateIndex()
    {
        // Ensure runs on every call, so the first call after InvalidateAll reads the index from
        // the document again before it is returned.
        _plateIndex.Ensure(Document, _linker);
        return _plateIndex;
    }

    public ISegmentDefinitionEditService DefinitionEdits() => new SegmentDefinitionEditService(Definitions, Segments, Renderer, Logger);
    public ISegmentInstanceLengthEditService LengthEdits() => new SegmentInstanceLengthEditService(Segments, Definitions, Renderer, Logger);
    public ISegmentInstanceColorEditService ColorEdits() => new SegmentInstanceColorEditService(Segments, Definitions, Renderer, Logger);
    public ISegmentInstanceTypeChangeService TypeChanges() => new SegmentInstanceTypeChangeService(Segments, Definitions, Renderer, Logger);
    public ISegmentCreationService Creation() => new SegmentCreationService(new SegmentFactory(), new SegmentSnapper(), Renderer, Segments, Definitions, Logger);
    public ISegmentInstancePlacementEditService PlacementEdits() => new SegmentInstancePlacementEditService(Segments, Definitions, Renderer, Logger);
    /// <summary>
    /// The image updater gets its own binder and writer but shares this context's linker with the
    /// renderer.
    /// </summary>
    public ISegmentDefinitionImageService Images() => new SegmentDefinitionImageService(Definitions, Segments,
        new DirectShapeImageUpdater(Document, _linker, new SharedParameterBinder(), new SegmentWriter()), Logger);

    /// <summary>Drops what was read from the model, so the next use reads it again.</summary>
    public void InvalidateAll() => _plateIndex.Invalidate();
}
