// Stand-in for the CAD host's API: the host's undo list, which the real API does not expose. Each
// committed transaction that changed the model is kept with the model as it was before it (the
// last 20); a transaction group's roll-back drops the ones it undid. The host's Undo command
// (RevitStandIn.HostSession: posted by an add-in or run by the user) puts the last one back and
// raises DocumentChanged (TransactionUndone) with what that undid.
namespace Autodesk.Revit.DB;

public partial class Document
{
    private const int UndoDepth = 20;
    private readonly List<(string Name, Snapshot Before)> _undo = [];

    internal int UndoCount => _undo.Count;

    internal void RecordUndo(string name, Snapshot before)
    {
        _undo.Add((name, before));
        if (_undo.Count > UndoDepth) _undo.RemoveAt(0);
    }

    internal void TrimUndo(int count)
    {
        if (_undo.Count > count) _undo.RemoveRange(count, _undo.Count - count);
    }

    /// <summary>Undoes the last transaction and gives its name; null when there is none or a transaction is open.</summary>
    internal string? Undo()
    {
        if (_undo.Count == 0 || OpenTransaction is not null || OpenGroups > 0) return null;
        var (name, before) = _undo[^1];
        _undo.RemoveAt(_undo.Count - 1);
        var (added, modified, deleted) = Diff(before);
        Restore(before);
        IsModified = true;
        Application.RaiseDocumentChanged(this, UndoOperation.TransactionUndone, [name], deleted, modified, added);
        return name;
    }
}
