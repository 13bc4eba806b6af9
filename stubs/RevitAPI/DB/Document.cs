// Stand-in for the CAD host's API (Autodesk.Revit.DB.Document): the elements of one model held in
// memory, loaded from and saved to the stand-in's JSON model file (format in ModelFile.cs).
// Changes need an open Transaction; a transaction's start takes a snapshot (deep copies of the
// elements' JSON state) that roll-back restores and commit compares to report what changed.
using System.Text.Json.Nodes;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB;

public partial class Document : IDisposable
{
    private static readonly Dictionary<string, Func<Document, JsonObject, Element>> Kinds = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Element"] = (d, o) => new Element(d, o),
        ["ElementType"] = (d, o) => new ElementType(d, o),
        ["Wall"] = (d, o) => new Wall(d, o),
        ["FamilyInstance"] = (d, o) => new FamilyInstance(d, o),
        ["Level"] = (d, o) => new Level(d, o),
        ["Phase"] = (d, o) => new Phase(d, o),
        ["PhaseFilter"] = (d, o) => new PhaseFilter(d, o),
        ["DesignOption"] = (d, o) => new DesignOption(d, o),
        ["RevitLinkType"] = (d, o) => new RevitLinkType(d, o),
        ["RevitLinkInstance"] = (d, o) => new RevitLinkInstance(d, o),
        ["IndependentTag"] = (d, o) => new IndependentTag(d, o),
        ["SpatialElementTag"] = (d, o) => new SpatialElementTag(d, o),
        ["TextElement"] = (d, o) => new TextElement(d, o),
        ["TextNote"] = (d, o) => new TextNote(d, o),
        ["ParameterFilterElement"] = (d, o) => new ParameterFilterElement(d, o),
        ["SelectionFilterElement"] = (d, o) => new SelectionFilterElement(d, o),
        ["DataStorage"] = (d, o) => new DataStorage(d, o),
        ["View"] = (d, o) => new View(d, o),
        ["View3D"] = (d, o) => new View3D(d, o),
        ["ViewPlan"] = (d, o) => new ViewPlan(d, o),
        ["ViewSection"] = (d, o) => new ViewSection(d, o),
        ["ViewSheet"] = (d, o) => new ViewSheet(d, o),
        ["ViewDrafting"] = (d, o) => new ViewDrafting(d, o),
        ["ViewSchedule"] = (d, o) => new ViewSchedule(d, o),
        ["DirectShape"] = (d, o) => new DirectShape(d, o),
        ["Material"] = (d, o) => new Material(d, o),
        ["ImageType"] = (d, o) => new ImageType(d, o),
        ["ProjectInfo"] = (d, o) => new ProjectInfo(d, o),
    };

    private readonly SortedDictionary<long, Element> _elements = new();
    internal readonly JsonObject Root;
    private long _nextId;

    internal Document(Application application, JsonObject root, string pathName)
    {
        Application = application;
        Root = root;
        PathName = pathName;
        Settings = new Settings(new Categories(root["categories"] as JsonArray));
        foreach (var node in root["elements"] as JsonArray ?? [])
            Add(node!.AsObject().DeepClone().AsObject());
        _nextId = Math.Max(_elements.Count == 0 ? 0 : _elements.Keys.Max(), 1000) + 1;
    }

    public Application Application { get; }
    public string PathName { get; private set; }
    public string Title => Model.Str(Root, "title") ?? Path.GetFileNameWithoutExtension(PathName);
    public bool IsLinked => Model.Bool(Root, "isLinked");
    public bool IsReadOnly => Model.Bool(Root, "isReadOnly");
    public bool IsWorkshared => Model.Bool(Root, "isWorkshared");
    public bool IsModelInCloud => Model.Bool(Root, "isModelInCloud");
    public ProjectInfo? ProjectInformation => _elements.Values.OfType<ProjectInfo>().FirstOrDefault();
    /// <summary>
    /// Always false in this stub, even for a family file, unlike Revit, which gives true when the
    /// document is a family document.
    /// </summary>
    public bool IsFamilyDocument => false;
    public bool IsModified { get; internal set; }
    public bool IsValidObject => Application.Documents.Contains(this);
    public Settings Settings { get; }

    /// <summary>True while a transaction (or sub-transaction) is open.</summary>
    public bool IsModifiable => OpenTransaction is not null;

    internal Transaction? OpenTransaction { get; set; }
    internal int OpenGroups { get; set; }

    public View? ActiveView
    {
        get => GetElement(Model.Id(Root, "activeView")) as View;
        internal set => Root["activeView"] = value?.Id.Value;
    }

    public PhaseArray Phases => new(_elements.Values.OfType<Phase>().OrderBy(p => p.SequenceNumber));

    public Element? GetElement(ElementId? id) => id is null ? null : _elements.GetValueOrDefault(id.Value);

    public Element? GetElement(string uniqueId) => _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

    public ICollection<ElementId> Delete(ElementId id) => Delete([id]);

    public ICollection<ElementId> Delete(ICollection<ElementId> ids)
    {
        EnsureModifiable();
        var deleted = new List<ElementId>();
        foreach (var id in ids)
        {
            if (!_elements.Remove(id.Value)) throw new Exceptions.ArgumentException("The element " + id + " does not exist in the document.");
            deleted.Add(id);
            // Elements hosted by or owned by the deleted one go with it.
            foreach (var dependent in _elements.Values.Where(e => e.Data["host"]?.GetValue<long>() == id.Value
                         || e.Data["ownerView"]?.GetValue<long>() == id.Value).ToList())
            {
                // Only direct dependents go, those whose host or ownerView is the deleted id, and
                // their own dependents stay. Revit also deletes dependents of dependents.
                _elements.Remove(dependent.Id.Value);
                deleted.Add(dependent.Id);
            }
        }
        return deleted;
    }

    public WorksetTable GetWorksetTable() => new(this);

    /// <summary>The stand-in keeps no derived geometry, so there is nothing to regenerate.</summary>
    public void Regenerate() => EnsureModifiable();

    public ModelPath? GetWorksharingCentralModelPath() =>
        IsWorkshared && Model.Str(Root, "centralPath") is { } p ? new ModelPath(p) : null;

    public ModelPath GetCloudModelPath() =>
        IsModelInCloud && Model.Str(Root, "cloudPath") is { } p ? new ModelPath(p)
            : throw new Exceptions.InvalidOperationException("The document is not a cloud model.");

    public void Save()
    {
        if (string.IsNullOrEmpty(PathName)) throw new Exceptions.InvalidOperationException("The document has never been saved.");
        SaveAs(PathName);
    }

    /// <summary>
    /// The options are ignored in this stub, so this is a plain Save(); Revit applies them when
    /// saving.
    /// </summary>
    public void Save(SaveOptions options) => Save();

    public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions());

    /// <summary>
    /// Of the options, only OverwriteExistingFile is checked here. MaximumBackups and the
    /// worksharing options set through SetWorksharingOptions are kept but never read, so no backups
    /// are made and no central model is written, unlike in Revit.
    /// </summary>
    public void SaveAs(string filepath, SaveAsOptions options)
    {
        if (IsModifiable) throw new Exceptions.InvalidOperationException("The document cannot be saved while a transaction is open.");
        if (File.Exists(filepath) && !options.OverwriteExistingFile && filepath != PathName)
            throw new Exceptions.InvalidOperationException("The file " + filepath + " exists.");
        var saveAs = filepath != PathName;
        ModelFile.Write(this, filepath);
        PathName = filepath;
        IsModified = false;
        if (saveAs) Application.RaiseDocumentSavedAs(this);
        else Application.RaiseDocumentSaved(this);
    }

    public bool Close() => Close(true);

    public bool Close(bool saveModified)
    {
        if (saveModified && IsModified && !string.IsNullOrEmpty(PathName)) Save();
        Application.CloseDocument(this);
        // Always gives true and closes any document, the active one included. Revit refuses to
        // close the active document through this method.
        return true;
    }

    /// <summary>The region the document's window shows of a view: its UIDocument's zoom corners.</summary>
    internal Func<View, IList<XYZ>>? VisibleRegion { get; set; }

    /// <summary>
    /// Writes a plain PNG of the export width, shaped like the region exported: the window's visible part of the
    /// active view, else the whole view (the first of a set); the stand-in draws nothing.
    /// </summary>
    public void ExportImage(ImageExportOptions options)
    {
        var path = options.FilePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? options.FilePath : options.FilePath + ".png";
        var view = options.ExportRange == ExportRange.SetOfViews ? (View)GetElement(options.Views[0])! : ActiveView!;
        var corners = options.ExportRange == ExportRange.VisibleRegionOfCurrentView && VisibleRegion is not null
            ? VisibleRegion(view)
            : Autodesk.Revit.UI.UIView.WholeView(view);
        var diagonal = corners[1] - corners[0];
        var aspect = Math.Abs(diagonal.DotProduct(view.UpDirection)) / Math.Max(1e-9, Math.Abs(diagonal.DotProduct(view.RightDirection)));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllBytes(path, Png.Blank(Math.Max(1, options.PixelSize), Math.Max(1, (int)Math.Round(options.PixelSize * aspect))));
    }

    public override string ToString() => Title;

    /// <summary>
    /// Empty here, so disposing releases nothing and leaves the document open and usable.
    /// </summary>
    public void Dispose() { }

    private readonly List<FailureMessage> _posted = [];

    /// <summary>Posts a failure for the open transaction; its commit hands it to FailuresProcessing.</summary>
    public FailureMessageKey PostFailure(FailureMessage message)
    {
        EnsureModifiable();
        _posted.Add(message);
        return new FailureMessageKey();
    }

    internal List<FailureMessage> TakePostedFailures()
    {
        var taken = _posted.ToList();
        _posted.Clear();
        return taken;
    }

    internal bool Holds(Element element) => _elements.TryGetValue(element.Id.Value, out var e) && ReferenceEquals(e, element);

    internal IEnumerable<Element> AllElements() => _elements.Values;

    internal void EnsureModifiable()
    {
        if (!IsModifiable)
            throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of a transaction.");
    }

    /// <summary>Creates an element from its JSON state; the id is given here.</summary>
    internal Element Create(JsonObject data)
    {
        EnsureModifiable();
        data["id"] = _nextId++;
        return Add(data);
    }

    private Element Add(JsonObject data)
    {
        var kind = Model.Str(data, "class") ?? "Element";
        var element = Kinds.TryGetValue(kind, out var make) ? make(this, data) : new Element(this, data);
        _elements[element.Id.Value] = element;
        return element;
    }

    internal Snapshot TakeSnapshot() =>
        new(_elements.ToDictionary(p => p.Key, p => (p.Value, (JsonObject)p.Value.Data.DeepClone())), _nextId);

    /// <summary>Puts the elements back as they were at the snapshot; the element objects stay the same.</summary>
    internal void Restore(Snapshot snapshot)
    {
        _elements.Clear();
        foreach (var (id, (element, data)) in snapshot.Elements)
        {
            element.Data = (JsonObject)data.DeepClone();
            _elements[id] = element;
        }
        _nextId = snapshot.NextId;
    }

    /// <summary>Added, modified and deleted ids since the snapshot.</summary>
    internal (List<ElementId> Added, List<ElementId> Modified, List<ElementId> Deleted) Diff(Snapshot snapshot)
    {
        var added = _elements.Keys.Where(k => !snapshot.Elements.ContainsKey(k)).Select(k => new ElementId(k)).ToList();
        var deleted = snapshot.Elements.Keys.Where(k => !_elements.ContainsKey(k)).Select(k => new ElementId(k)).ToList();
        var modified = _elements.Where(p => snapshot.Elements.TryGetValue(p.Key, out var old)
                                            && !JsonNode.DeepEquals(old.Data, p.Value.Data))
            .Select(p => new ElementId(p.Key)).ToList();
        return (added, modified, deleted);
    }

    internal JsonArray ElementsJson() => new(_elements.Values.Select(e => (JsonNode?)e.Data.DeepClone()).ToArray());

    internal sealed record Snapshot(Dictionary<long, (Element Element, JsonObject Data)> Elements, long NextId);
}

public class Settings
{
    internal Settings(Categories categories) { Categories = categories; }
    public Categories Categories { get; }
}

public class PhaseArray : IEnumerable<Phase>
{
    private readonly List<Phase> _items;
    internal PhaseArray(IEnumerable<Phase> items) { _items = items.ToList(); }
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public Phase this[int index] => _items[index];
    public IEnumerator<Phase> GetEnumerator() => _items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class WorksetTable
{
    private readonly Document _document;
    internal WorksetTable(Document document) { _document = document; }

    /// <summary>From the model file's "worksets": [{"id":1,"name":"...","visibleByDefault":true}].</summary>
    public Workset GetWorkset(WorksetId id)
    {
        var node = (_document.Root["worksets"] as JsonArray)?.OfType<JsonObject>()
            .FirstOrDefault(w => w["id"]?.GetValue<int>() == id.IntegerValue)
            ?? throw new Exceptions.ArgumentException("No workset " + id + " in the document.");
        return new Workset(id, Model.Str(node, "name") ?? id.ToString(), node["visibleByDefault"]?.GetValue<bool>() ?? true)
        {
            IsOpen = node["isOpen"]?.GetValue<bool>() ?? true,
            Kind = Model.EnumOr(node, "kind", WorksetKind.UserWorkset),
        };
    }
}

public class Workset
{
    internal Workset(WorksetId id, string name, bool visibleByDefault) { Id = id; Name = name; IsVisibleByDefault = visibleByDefault; }
    public WorksetId Id { get; }
    public string Name { get; }
    public bool IsVisibleByDefault { get; }
    public bool IsOpen { get; internal init; } = true;
    public WorksetKind Kind { get; internal init; } = WorksetKind.UserWorkset;
}

public class ModelPath
{
    internal ModelPath(string path) { Path = path; }
    internal string Path { get; }
    public override string ToString() => Path;
}

public static class ModelPathUtils
{
    public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new(path);
}

public class SaveAsOptions
{
    public bool OverwriteExistingFile { get; set; }
    public int MaximumBackups { get; set; }
    internal WorksharingSaveAsOptions? Worksharing { get; private set; }
    public void SetWorksharingOptions(WorksharingSaveAsOptions options) => Worksharing = options;
}

public class WorksharingSaveAsOptions
{
    public bool SaveAsCentral { get; set; }
}

public enum DetachFromCentralOption { DoNotDetach = 0, DetachAndPreserveWorksets = 1, DetachAndDiscardWorksets = 2, ClearTransmittedSaveAsNewCentral = 3 }

public class OpenOptions
{
    public DetachFromCentralOption DetachFromCentralOption { get; set; }
    public bool Audit { get; set; }
}

public enum CheckoutStatus { OwnedByCurrentUser = 0, OwnedByOtherUser = 1, NotOwned = 2 }

public static class WorksharingUtils
{
    /// <summary>The stand-in has one user, so nothing is owned by another.</summary>
    public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId) =>
        document.IsWorkshared ? CheckoutStatus.OwnedByCurrentUser : CheckoutStatus.NotOwned;
}

/// <summary>What a model file says about itself without opening it.</summary>
public class BasicFileInfo
{
    private BasicFileInfo(bool workshared) { IsWorkshared = workshared; }
    public bool IsWorkshared { get; }
    /// <summary>
    /// The stub reads only isWorkshared from the JSON model file and offers no other members,
    /// unlike Revit, whose BasicFileInfo reports much more about a file.
    /// </summary>
    public static BasicFileInfo Extract(string file) => new(ModelFile.Parse(file)["isWorkshared"]?.GetValue<bool>() ?? false);
}

public enum UnitSystem { Imperial = 0, Metric = 1 }

/// <summary>
/// Has no members in this stub, unlike Revit's SaveOptions, which carries settings such as Compact.
/// </summary>
public class SaveOptions { }

public class ImageExportOptions
{
    public string FilePath { get; set; } = string.Empty;
    public int PixelSize { get; set; } = 512;
    public ImageFileType HLRandWFViewsFileType { get; set; }
    public ImageFileType ShadowViewsFileType { get; set; }
    public ImageResolution ImageResolution { get; set; }
    public ExportRange ExportRange { get; set; }
    public ZoomFitType ZoomType { get; set; }
    public FitDirectionType FitDirection { get; set; }
    public int Zoom { get; set; } = 100;
    private IList<ElementId> _views = [];
    public void SetViewsAndSheets(IList<ElementId> views) => _views = views;
    internal IList<ElementId> Views => _views;
    public static string GetFileName(Document document, ElementId viewId) => document.Title + " - " + viewId;
}

internal static class Png
{
    /// <summary>A valid grey PNG of the size asked (stored, uncompressed deflate blocks).</summary>
    public static byte[] Blank(int width, int height)
    {
        var raw = new MemoryStream();
        for (var y = 0; y < height; y++)
        {
            raw.WriteByte(0);
            for (var x = 0; x < width * 3; x++) raw.WriteByte(0xF0);
        }
        var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        var header = new byte[13];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8; header[9] = 2;
        Chunk(png, "IHDR", header);
        var z = new MemoryStream();
        using (var zlib = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true))
            zlib.Write(raw.ToArray());
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static uint Crc(byte[] data)
    {
        var c = 0xFFFFFFFFu;
        foreach (var b in data)
        {
            c ^= b;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        return c ^ 0xFFFFFFFFu;
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        var len = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(len, data.Length);
        s.Write(len);
        var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        s.Write(body);
        var crc = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(crc, Crc(body));
        s.Write(crc);
    }
}
