// Stand-in for the CAD host's API (Autodesk.Revit.DB.Transaction, TransactionGroup,
// SubTransaction). Start snapshots the document; RollBack restores the snapshot; Commit runs the
// updaters its change triggers, raises FailuresProcessing (a handler may turn it into a roll-back)
// and then DocumentChanged with the ids added, modified and deleted since Start, and puts the
// change on the document's undo list (Undo.cs).
namespace Autodesk.Revit.DB;

public class Transaction : IDisposable
{
    private readonly Document _document;
    private Document.Snapshot? _snapshot;
    private TransactionStatus _status = TransactionStatus.Uninitialized;

    public Transaction(Document document) : this(document, string.Empty) { }

    public Transaction(Document document, string name)
    {
        _document = document;
        Name = name;
    }

    public string Name { get; private set; }
    public bool IsValidObject => true;

    public TransactionStatus Start()
    {
        if (_status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
        if (string.IsNullOrEmpty(Name)) throw new Exceptions.InvalidOperationException("A transaction needs a name to start.");
        if (_document.IsReadOnly) throw new Exceptions.InvalidOperationException("The document is read-only.");
        if (_document.OpenTransaction is not null)
            throw new Exceptions.InvalidOperationException("Another transaction is already open in the document.");
        _snapshot = _document.TakeSnapshot();
        _document.OpenTransaction = this;
        _status = TransactionStatus.Started;
        return _status;
    }

    public TransactionStatus Start(string name)
    {
        Name = name;
        return Start();
    }

    public TransactionStatus Commit()
    {
        if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
        RunUpdaters();
        var failures = new FailuresAccessor(_document, _document.TakePostedFailures(), Name);
        if (_document.Application.RaiseFailuresProcessing(failures) == FailureProcessingResult.ProceedWithRollBack)
            return RollBack();
        var (added, modified, deleted) = _document.Diff(_snapshot!);
        _document.OpenTransaction = null;
        _status = TransactionStatus.Committed;
        if (added.Count + modified.Count + deleted.Count > 0) _document.IsModified = true;
        if (added.Count + modified.Count + deleted.Count > 0) _document.RecordUndo(Name, _snapshot!);
        _document.Application.RaiseDocumentChanged(_document, UndoOperation.TransactionCommitted, [Name], added, modified, deleted);
        return _status;
    }

    /// <summary>
    /// The registered updaters whose triggers select part of the change run inside the
    /// transaction, before its failures are processed; one that throws is reported and skipped.
    /// </summary>
    private void RunUpdaters()
    {
        if (!UpdaterRegistry.Any) return;
        var (added, modified, deleted) = _document.Diff(_snapshot!);
        var before = _snapshot!.Elements;
        foreach (var (updater, data) in UpdaterRegistry.Triggered(_document, id => before.TryGetValue(id.Value, out var e) ? e.Element : null, added, modified, deleted))
        {
            try { updater.Execute(data); }
            catch (Exception e) { RevitStandIn.HostSession.Current.Print([$"[host] updater {updater.GetUpdaterName()} threw {e.GetType().Name}: {e.Message}"]); }
        }
    }

    public TransactionStatus RollBack()
    {
        if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
        _document.Restore(_snapshot!);
        _document.OpenTransaction = null;
        _status = TransactionStatus.RolledBack;
        return _status;
    }

    public TransactionStatus GetStatus() => _status;
    public bool HasStarted() => _status != TransactionStatus.Uninitialized;
    public bool HasEnded() => _status is TransactionStatus.Committed or TransactionStatus.RolledBack;
    /// <summary>
    /// Every call returns a new default object, and SetFailureHandlingOptions ignores its argument,
    /// so options set on a transaction never take effect here, unlike Revit, which keeps them and
    /// applies them when the transaction's failures are processed.
    /// </summary>
    public FailureHandlingOptions GetFailureHandlingOptions() => new();
    public void SetFailureHandlingOptions(FailureHandlingOptions options) { }
    public string GetName() => Name;
    public void SetName(string name) => Name = name;

    public void Dispose()
    {
        if (_status == TransactionStatus.Started) RollBack();
    }
}

public class SubTransaction : IDisposable
{
    private readonly Document _document;
    private Document.Snapshot? _snapshot;
    private TransactionStatus _status = TransactionStatus.Uninitialized;

    public SubTransaction(Document document) { _document = document; }

    public TransactionStatus Start()
    {
        if (_document.OpenTransaction is null) throw new Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
        _snapshot = _document.TakeSnapshot();
        return _status = TransactionStatus.Started;
    }

    /// <summary>
    /// Commit and RollBack here do not check that the sub-transaction was started, unlike Revit,
    /// which throws when either is called on one that is not started.
    /// </summary>
    public TransactionStatus Commit() => _status = TransactionStatus.Committed;

    public TransactionStatus RollBack()
    {
        _document.Restore(_snapshot!);
        return _status = TransactionStatus.RolledBack;
    }

    public bool HasStarted() => _status != TransactionStatus.Uninitialized;
    public bool HasEnded() => _status is TransactionStatus.Committed or TransactionStatus.RolledBack;

    public void Dispose()
    {
        if (_status == TransactionStatus.Started) RollBack();
    }
}

/// <summary>
/// Groups transactions: RollBack undoes every transaction committed inside it and raises
/// DocumentChanged (TransactionGroupRolledBack) with what that undid; Assimilate and Commit keep them.
/// </summary>
public class TransactionGroup : IDisposable
{
    private readonly Document _document;
    private Document.Snapshot? _snapshot;
    private bool _modifiedBefore;
    private int _undoCount;
    private TransactionStatus _status = TransactionStatus.Uninitialized;

    public TransactionGroup(Document document) : this(document, string.Empty) { }

    public TransactionGroup(Document document, string name)
    {
        _document = document;
        Name = name;
    }

    public string Name { get; private set; }
    public bool IsFailureHandlingForcedModal { get; set; }

    public TransactionStatus Start()
    {
        if (_status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The group has already been started.");
        if (_document.OpenTransaction is not null)
            throw new Exceptions.InvalidOperationException("A transaction group cannot start while a transaction is open.");
        _snapshot = _document.TakeSnapshot();
        _undoCount = _document.UndoCount;
        _modifiedBefore = _document.IsModified;
        _document.OpenGroups++;
        return _status = TransactionStatus.Started;
    }

    public TransactionStatus Start(string name)
    {
        Name = name;
        return Start();
    }

    /// <summary>
    /// Assimilate ends the group just as Commit does, leaving each inner transaction as its own
    /// undo entry, whereas Revit's Assimilate merges them into one entry under the group's name.
    /// </summary>
    public TransactionStatus Assimilate() => End(TransactionStatus.Committed);

    public TransactionStatus Commit() => End(TransactionStatus.Committed);

    public TransactionStatus RollBack()
    {
        if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The group has not been started.");
        if (_document.OpenTransaction is not null) _document.OpenTransaction.RollBack();
        var (added, modified, deleted) = _document.Diff(_snapshot!);
        _document.Restore(_snapshot!);
        _document.TrimUndo(_undoCount);
        _document.IsModified = _modifiedBefore;
        End(TransactionStatus.RolledBack);
        // What the group undoes: its added elements are deleted again and its deleted ones come back.
        if (added.Count + modified.Count + deleted.Count > 0)
            _document.Application.RaiseDocumentChanged(_document, UndoOperation.TransactionGroupRolledBack, [Name], deleted, modified, added);
        return _status;
    }

    public TransactionStatus GetStatus() => _status;
    public bool HasStarted() => _status != TransactionStatus.Uninitialized;
    public bool HasEnded() => _status is TransactionStatus.Committed or TransactionStatus.RolledBack;

    private TransactionStatus End(TransactionStatus status)
    {
        if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The group has not been started.");
        if (status == TransactionStatus.Committed && _document.OpenTransaction is not null)
            throw new Exceptions.InvalidOperationException("A transaction is still open inside the group.");
        _document.OpenGroups--;
        return _status = status;
    }

    public void Dispose()
    {
        if (_status == TransactionStatus.Started) RollBack();
    }
}
