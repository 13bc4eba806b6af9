// Stand-in for the CAD host's API (Autodesk.Revit.DB.Events): the arguments of the application
// events the stand-in raises from documents and transactions.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Events;

public enum RevitAPIEventStatus { Failed = -1, Succeeded = 0, Cancelled = 1 }

public class RevitAPIEventArgs : EventArgs
{
    /// <summary>
    /// Both are fixed at false here. Pre-events built on these arguments, such as DocumentClosing,
    /// therefore cannot be cancelled. In the host, cancellable pre-events report true and
    /// IsCancelled reflects a Cancel call.
    /// </summary>
    public bool Cancellable => false;
    public bool IsCancelled() => false;
}

public class RevitAPIPreDocEventArgs : RevitAPIEventArgs
{
    internal RevitAPIPreDocEventArgs(Document document) { Document = document; }
    public Document Document { get; }
}

public class RevitAPIPostDocEventArgs : RevitAPIEventArgs
{
    internal RevitAPIPostDocEventArgs(Document? document, RevitAPIEventStatus status) { Document = document; Status = status; }
    public Document? Document { get; }
    public RevitAPIEventStatus Status { get; }
}

public class DocumentChangedEventArgs : RevitAPIEventArgs
{
    private readonly Document _document;
    private readonly ICollection<string> _names;
    private readonly ICollection<ElementId> _added;
    private readonly ICollection<ElementId> _modified;
    private readonly ICollection<ElementId> _deleted;

    internal DocumentChangedEventArgs(Document document, UndoOperation operation, ICollection<string> names,
        ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
    {
        _document = document; Operation = operation; _names = names; _added = added; _modified = modified; _deleted = deleted;
    }

    public UndoOperation Operation { get; }
    public Document GetDocument() => _document;
    public IList<string> GetTransactionNames() => _names.ToList();
    public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
    public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
    public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
    public ICollection<ElementId> GetAddedElementIds(ElementFilter filter) => _added.Where(id => filter.PassesFilter(_document, id)).ToList();
    public ICollection<ElementId> GetModifiedElementIds(ElementFilter filter) => _modified.Where(id => filter.PassesFilter(_document, id)).ToList();
    /// <summary>
    /// The ChangeType argument is ignored. Any added or modified id gives true and a deleted id
    /// gives false, unlike the host, which checks the id's changes against the given change type.
    /// </summary>
    public bool IsChangeTriggered(ElementId id, ChangeType type) => _added.Contains(id) || _modified.Contains(id);
}


public class FailuresProcessingEventArgs : RevitAPIEventArgs
{
    private readonly FailuresAccessor _accessor;
    internal FailuresProcessingEventArgs(FailuresAccessor accessor) { _accessor = accessor; }
    internal FailureProcessingResult Result { get; private set; } = FailureProcessingResult.Continue;
    public FailuresAccessor GetFailuresAccessor() => _accessor;
    public FailureProcessingResult GetProcessingResult() => Result;
    public void SetProcessingResult(FailureProcessingResult result) => Result = result;
}

public class DocumentOpenedEventArgs : RevitAPIPostDocEventArgs
{
    internal DocumentOpenedEventArgs(Document? d, RevitAPIEventStatus s) : base(d, s) { }
}

public class DocumentCreatedEventArgs : RevitAPIPostDocEventArgs
{
    internal DocumentCreatedEventArgs(Document? d, RevitAPIEventStatus s) : base(d, s) { }
}

public class DocumentSavedEventArgs : RevitAPIPostDocEventArgs
{
    internal DocumentSavedEventArgs(Document? d, RevitAPIEventStatus s) : base(d, s) { }
}

public class DocumentSavedAsEventArgs : RevitAPIPostDocEventArgs
{
    internal DocumentSavedAsEventArgs(Document? d, RevitAPIEventStatus s) : base(d, s) { }
}

public class DocumentClosingEventArgs : RevitAPIPreDocEventArgs
{
    internal DocumentClosingEventArgs(Document d) : base(d) { }
}

public class DocumentClosedEventArgs : RevitAPIEventArgs
{
    internal DocumentClosedEventArgs(int documentId, RevitAPIEventStatus status) { DocumentId = documentId; Status = status; }
    public int DocumentId { get; }
    public RevitAPIEventStatus Status { get; }
}

public class DocumentOpeningEventArgs : RevitAPIEventArgs
{
    internal DocumentOpeningEventArgs(string path) { PathName = path; }
    public string PathName { get; }
}

public class ApplicationInitializedEventArgs : RevitAPIEventArgs { }
