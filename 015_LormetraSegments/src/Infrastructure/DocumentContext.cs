using System;
using Autodesk.Revit.DB;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Storage;
using Serilog;

namespace Lormetra.Segments.Infrastructure;

/// <summary>
/// The per-document service bundle the commands and MCP tools share: the repositories in the
/// document's extensible storage and the plate index.
/// </summary>
public sealed class DocumentContext
{
    private readonly ElementLinker _linker = new();
    private readonly PlateIndex _plateIndex = new();

    public DocumentContext(Document document, ILogger logger)
    {
        Document = document ?? throw new ArgumentNullException(nameof(document));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        Segments = new ExtensibleStorageSegmentRepository(document);
        Definitions = new ExtensibleStorageSegmentDefinitionRepository(document);
    }

    public Document Document { get; }
    public ILogger Logger { get; }
    public ISegmentRepository Segments { get; }
    public ISegmentDefinitionRepository Definitions { get; }
    public ElementLinker Linker => _linker;

    public ISegmentRepository GetSegmentStore() => Segments;
    public ISegmentDefinitionRepository GetProfileStore() => Definitions;

    /// <summary>The plate index, built from the document on first use.</summary>
    public PlateIndex GetPlateIndex()
    {
        _plateIndex.Ensure(Document, _linker);
        return _plateIndex;
    }


    /// <summary>Drops what was read from the model, so the next use reads it again.</summary>
    public void InvalidateAll() => _plateIndex.Invalidate();
}
