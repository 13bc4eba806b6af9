/*
 * Stands in for both repositories, the renderer and the image propagator at once, so one instance
 * can be passed for every port a service needs. It keeps two dictionaries keyed by id and a list
 * of call records. Tests seed it through AddType and AddPiece, run a service, then inspect the
 * dictionaries and Drawn.
 */
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Domain;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Application.Services.Tests;

/// <summary>In-memory ports the services run over: both repositories, the renderer and the image propagator.</summary>
internal sealed class Model : ISegmentRepository, ISegmentDefinitionRepository, ISegmentRenderer, ISegmentDefinitionImagePropagator
{
    public readonly Dictionary<Guid, Segment> Segments = new();
    public readonly Dictionary<Guid, SegmentDefinition> Types = new();
    /// <summary>
    /// Each render, update, erase and image call adds one text record such as "render &lt;id&gt;"
    /// or "erase &lt;id&gt;", so tests can count redraws by prefix.
    /// </summary>
    public readonly List<string> Drawn = new();
    /// <summary>
    /// A logger that discards everything.
    /// </summary>
    public static readonly Serilog.ILogger Log = Serilog.Core.Logger.None;

    public SegmentDefinition AddType(string mark, double length = 4, LengthInheritanceMode mode = LengthInheritanceMode.Shared)
    {
        // Every type gets width 0.5, thickness 0.03 and color (1, 2, 3). Only mark, length and
        // length mode vary, and they default to length 4 and Shared.
        var type = new SegmentDefinition(Guid.NewGuid(), mark, null, SegmentType.Generic, new Dimensions(length, 0.5, 0.03),
            new SegmentColor(1, 2, 3), lengthInheritanceMode: mode);
        Types[type.Id] = type;
        return type;
    }

    public Segment AddPiece(SegmentDefinition type, double? length = null, string? ral = null, DateTime? created = null)
    {
        // Pieces start at the origin and run along +X with +Z up. Length and RAL code default to
        // the type's values.
        var piece = new Segment(Guid.NewGuid(), type.Id, new Point3D(0, 0, 0), new Vector3D(1, 0, 0), new Vector3D(0, 0, 1),
            length ?? type.Dimensions.Length, createdAtUtc: created, ralCode: ral ?? type.RalCode);
        Segments[piece.Id] = piece;
        return piece;
    }

    /// <summary>
    /// Save overwrites by id, so saving an edited copy replaces the stored one.
    /// </summary>
    void ISegmentRepository.Save(Segment segment) => Segments[segment.Id] = segment;
    IReadOnlyList<Segment> ISegmentRepository.GetAll() => Segments.Values.ToList();
    /// <summary>
    /// An unknown id yields null, despite the non-nullable return type.
    /// </summary>
    Segment ISegmentRepository.FindById(Guid id) => Segments.GetValueOrDefault(id)!;
    void ISegmentRepository.Delete(Guid id) => Segments.Remove(id);
    void ISegmentDefinitionRepository.Save(SegmentDefinition definition) => Types[definition.Id] = definition;
    IReadOnlyList<SegmentDefinition> ISegmentDefinitionRepository.GetAll() => Types.Values.ToList();
    SegmentDefinition ISegmentDefinitionRepository.FindById(Guid id) => Types.GetValueOrDefault(id)!;
    void ISegmentDefinitionRepository.Delete(Guid id) => Types.Remove(id);
    public void Render(Segment segment, SegmentDefinition definition) => Drawn.Add("render " + segment.Id);
    public void Update(Segment segment, SegmentDefinition definition) => Drawn.Add("update " + segment.Id);
    public void Erase(Guid segmentId) => Drawn.Add("erase " + segmentId);

    public int Propagate(string mark, string imagePath)
    {
        Drawn.Add("image " + mark + " " + imagePath);
        // Returns the number of pieces whose type carries the mark. Every piece's DefinitionId
        // must be in Types, or the indexer throws.
        return Segments.Values.Count(s => Types[s.DefinitionId].Mark == mark);
    }

    public int PropagateToSegments(IReadOnlyList<Guid> segmentIds, string imagePath)
    {
        Drawn.Add("image " + segmentIds.Count + " " + imagePath);
        // Reports every id given as reached, without checking that it exists.
        return segmentIds.Count;
    }
}
