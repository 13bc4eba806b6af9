// Stand-in for the CAD host's API (Autodesk.Revit.ApplicationServices): the session's
// application, holding the open documents and the application-wide events the stand-in raises.
using System.Collections;
using System.Text.Json.Nodes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices;

public enum LanguageType
{
    Unknown = -1, English_USA = 0, German = 1, Spanish = 2, French = 3, Italian = 4, Dutch = 5,
    Chinese_Simplified = 6, Chinese_Traditional = 7, Japanese = 8, Korean = 9, Russian = 10, Czech = 11,
    Polish = 12, Hungarian = 13, Brazilian_Portuguese = 14, English_GB = 15,
}

public enum ProductType { Unknown = 0, Revit = 1 }

public partial class Application
{
    private readonly List<Document> _documents = [];
    private int _closedCount;

    internal Application(string versionNumber, LanguageType language)
    {
        VersionNumber = versionNumber;
        Language = language;
    }

    public string VersionNumber { get; }
    public string VersionBuild => VersionNumber + ".0.0.0";
    public string VersionName => "Stand-in " + VersionNumber;
    public string SubVersionNumber => VersionNumber + ".0";
    public LanguageType Language { get; }
    public ProductType Product => ProductType.Revit;
    /// <summary>
    /// Username here is the operating system's login name, whereas the host reports the user name
    /// set in its own session.
    /// </summary>
    public string Username => Environment.UserName;

    /// <summary>Template path for new projects; the stand-in starts new models empty.</summary>
    public string DefaultProjectTemplate { get; set; } = string.Empty;

    public DocumentSet Documents => new(_documents);

    public event EventHandler<DocumentChangedEventArgs>? DocumentChanged;
    public event EventHandler<FailuresProcessingEventArgs>? FailuresProcessing;
    public event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;
    public event EventHandler<DocumentCreatedEventArgs>? DocumentCreated;
    public event EventHandler<DocumentSavedEventArgs>? DocumentSaved;
    public event EventHandler<DocumentSavedAsEventArgs>? DocumentSavedAs;
    public event EventHandler<DocumentClosingEventArgs>? DocumentClosing;
    public event EventHandler<DocumentClosedEventArgs>? DocumentClosed;

    /// <summary>Opens a JSON model file (format in ModelFile.cs).</summary>
    public Document OpenDocumentFile(string path)
    {
        var document = ModelFile.Read(this, path);
        _documents.Add(document);
        // Only DocumentOpened is raised here; the host also raises DocumentOpening before the file
        // is read.
        DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document, RevitAPIEventStatus.Succeeded));
        return document;
    }

    /// <summary>A new model: the template, when it is a model file, else one level and one plan.</summary>
    public Document NewProjectDocument(string templateFileName)
    {
        // A template path that names no file gives an empty model here, where the host fails on a
        // missing template.
        var root = File.Exists(templateFileName) ? ModelFile.Parse(templateFileName) : ModelFile.Empty();
        root["title"] = "Project" + (_documents.Count + 1);
        var document = new Document(this, root, string.Empty);
        _documents.Add(document);
        DocumentCreated?.Invoke(this, new DocumentCreatedEventArgs(document, RevitAPIEventStatus.Succeeded));
        return document;
    }

    /// <summary>A new empty model (one level, one phase, one plan).</summary>
    public Document NewProjectDocument(UnitSystem unitSystem) => NewProjectDocument(string.Empty);

    internal void CloseDocument(Document document)
    {
        DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
        _documents.Remove(document);
        // The closed event's id here is a running count of closes, not the id the host also gave
        // in DocumentClosing.
        DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(++_closedCount, RevitAPIEventStatus.Succeeded));
    }

    internal FailureProcessingResult RaiseFailuresProcessing(FailuresAccessor accessor)
    {
        var args = new FailuresProcessingEventArgs(accessor);
        FailuresProcessing?.Invoke(this, args);
        return args.Result;
    }

    internal void RaiseDocumentChanged(Document document, UndoOperation operation, ICollection<string> names,
        ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted) =>
        DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(document, operation, names, added, modified, deleted));

    internal void RaiseDocumentSaved(Document d) => DocumentSaved?.Invoke(this, new DocumentSavedEventArgs(d, RevitAPIEventStatus.Succeeded));

    internal void RaiseDocumentSavedAs(Document d) => DocumentSavedAs?.Invoke(this, new DocumentSavedAsEventArgs(d, RevitAPIEventStatus.Succeeded));
}

/// <summary>The application as an add-in sees it at startup: the same events, plus ApplicationInitialized.</summary>
public partial class ControlledApplication
{
    internal ControlledApplication(Application application) { App = application; }

    internal Application App { get; }
    public string VersionNumber => App.VersionNumber;
    public string VersionBuild => App.VersionBuild;
    public string VersionName => App.VersionName;
    public string SubVersionNumber => App.SubVersionNumber;
    public LanguageType Language => App.Language;

    public event EventHandler<Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs>? ApplicationInitialized;

    public event EventHandler<DocumentChangedEventArgs>? DocumentChanged { add => App.DocumentChanged += value; remove => App.DocumentChanged -= value; }
    public event EventHandler<FailuresProcessingEventArgs>? FailuresProcessing { add => App.FailuresProcessing += value; remove => App.FailuresProcessing -= value; }
    public event EventHandler<DocumentOpenedEventArgs>? DocumentOpened { add => App.DocumentOpened += value; remove => App.DocumentOpened -= value; }
    public event EventHandler<DocumentCreatedEventArgs>? DocumentCreated { add => App.DocumentCreated += value; remove => App.DocumentCreated -= value; }
    public event EventHandler<DocumentSavedEventArgs>? DocumentSaved { add => App.DocumentSaved += value; remove => App.DocumentSaved -= value; }
    public event EventHandler<DocumentSavedAsEventArgs>? DocumentSavedAs { add => App.DocumentSavedAs += value; remove => App.DocumentSavedAs -= value; }
    public event EventHandler<DocumentClosingEventArgs>? DocumentClosing { add => App.DocumentClosing += value; remove => App.DocumentClosing -= value; }
    public event EventHandler<DocumentClosedEventArgs>? DocumentClosed { add => App.DocumentClosed += value; remove => App.DocumentClosed -= value; }

    internal void RaiseApplicationInitialized() => ApplicationInitialized?.Invoke(this, new Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs());
}

public class DocumentSet : IEnumerable<Document>
{
    private readonly List<Document> _items;
    internal DocumentSet(List<Document> items) { _items = items; }
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public bool Contains(Document document) => _items.Contains(document);
    public IEnumerator<Document> GetEnumerator() => _items.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
