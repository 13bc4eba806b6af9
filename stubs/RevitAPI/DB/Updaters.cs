// Stand-in for the CAD host's API (dynamic model update: IUpdater, UpdaterRegistry, AddInId,
// ChangeType): the registry keeps each updater with its triggers (an element filter and the kind
// of change); Triggered answers which of a change's ids an updater's triggers select.
namespace Autodesk.Revit.DB;

/// <summary>
/// Keeps registered updaters in one static table keyed by UpdaterId, each with triggers that pair
/// an element filter with change kinds; Triggered orders updaters by change priority, picks the
/// added, modified and deleted ids their triggers select (deleted ones through the before lookup),
/// and hands each matching updater an UpdaterData.
/// </summary>
public class AddInId
{
    public AddInId(Guid guid) { Guid = guid; }
    public Guid Guid { get; }
    public Guid GetGUID() => Guid;
}

public class UpdaterId
{
    public UpdaterId(AddInId addInId, Guid guid) { AddInId = addInId; Guid = guid; }
    public AddInId AddInId { get; }
    public Guid Guid { get; }
    public Guid GetGUID() => Guid;
    public override bool Equals(object? obj) => obj is UpdaterId o && o.Guid == Guid && o.AddInId.Guid == AddInId.Guid;
    public override int GetHashCode() => Guid.GetHashCode();
}

public enum ChangePriority
{
    GridsLevelsReferencePlanes, Annotations, Views, FloorsRoofsStructuralWalls, DoorsOpeningsWindows,
    MEPAccessoriesFittingsSegmentsWires, MEPFixtures, MEPSystems, Structure, RoomsSpacesZones, FreeStandingComponents,
}

/// <summary>The kind of change a trigger reacts to: any change, an addition or a deletion.</summary>
public class ChangeType
{
    internal enum Kind { Any, Addition, Deletion }

    internal ChangeType(params Kind[] kinds) { Kinds = kinds; }
    internal Kind[] Kinds { get; }

    public static ChangeType ConcatenateChangeTypes(ChangeType a, ChangeType b) => new([.. a.Kinds, .. b.Kinds]);
}

public partial class Element
{
    public static ChangeType GetChangeTypeAny() => new(ChangeType.Kind.Any);
    public static ChangeType GetChangeTypeElementAddition() => new(ChangeType.Kind.Addition);
    public static ChangeType GetChangeTypeElementDeletion() => new(ChangeType.Kind.Deletion);
}

public interface IUpdater
{
    void Execute(UpdaterData data);
    UpdaterId GetUpdaterId();
    ChangePriority GetChangePriority();
    string GetUpdaterName();
    string GetAdditionalInformation();
}

/// <summary>What an updater is told about the change it was triggered by.</summary>
public class UpdaterData
{
    private readonly ICollection<ElementId> _added;
    private readonly ICollection<ElementId> _modified;
    private readonly ICollection<ElementId> _deleted;

    internal UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
    {
        Document = document; _added = added; _modified = modified; _deleted = deleted;
    }

    internal Document Document { get; }
    public Document GetDocument() => Document;
    public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
    public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
    public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
    /// <summary>
    /// This stub ignores the change type argument, so any added, modified or deleted id counts;
    /// Revit checks the change against the given type.
    /// </summary>
    public bool IsChangeTriggered(ElementId id, ChangeType type) => _added.Contains(id) || _modified.Contains(id) || _deleted.Contains(id);
}

public static class UpdaterRegistry
{
    private sealed record Trigger(ElementFilter Filter, ChangeType Change);

    private static readonly Dictionary<UpdaterId, (IUpdater Updater, List<Trigger> Triggers)> Registered = new();

    public static void RegisterUpdater(IUpdater updater) => RegisterUpdater(updater, false);

    public static void RegisterUpdater(IUpdater updater, bool isOptional)
    {
        var id = updater.GetUpdaterId();
        if (Registered.ContainsKey(id)) throw new Exceptions.ArgumentException("The updater is already registered.");
        Registered[id] = (updater, []);
    }

    public static void UnregisterUpdater(UpdaterId id)
    {
        if (!Registered.Remove(id)) throw new Exceptions.ArgumentException("The updater is not registered.");
    }

    public static bool IsUpdaterRegistered(UpdaterId id) => Registered.ContainsKey(id);

    internal static bool Any => Registered.Count > 0;

    public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) => Get(id).Triggers.Add(new Trigger(filter, change));

    public static void RemoveAllTriggers(UpdaterId id) => Get(id).Triggers.Clear();

    /// <summary>
    /// The registered updaters whose triggers select part of a change, in priority order, each
    /// with the data it is handed. Deleted elements are matched as they were before the change
    /// (<paramref name="before"/> finds them).
    /// </summary>
    internal static List<(IUpdater Updater, UpdaterData Data)> Triggered(Document document, Func<ElementId, Element?> before,
        ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
    {
        var result = new List<(IUpdater, UpdaterData)>();
        foreach (var (updater, triggers) in Registered.Values.OrderBy(r => r.Updater.GetChangePriority()).ToList())
        {
            bool Selects(ElementId id, Element? element, ChangeType.Kind kind) =>
                element is not null && triggers.Any(t => t.Filter.PassesFilter(element)
                                                         && (t.Change.Kinds.Contains(ChangeType.Kind.Any) || t.Change.Kinds.Contains(kind)));
            var a = added.Where(id => Selects(id, document.GetElement(id), ChangeType.Kind.Addition)).ToList();
            var m = modified.Where(id => Selects(id, document.GetElement(id), ChangeType.Kind.Any)).ToList();
            var d = deleted.Where(id => Selects(id, before(id), ChangeType.Kind.Deletion)).ToList();
            if (a.Count + m.Count + d.Count > 0) result.Add((updater, new UpdaterData(document, a, m, d)));
        }
        return result;
    }

    private static (IUpdater Updater, List<Trigger> Triggers) Get(UpdaterId id) =>
        Registered.TryGetValue(id, out var r) ? r : throw new Exceptions.ArgumentException("The updater is not registered.");
}
