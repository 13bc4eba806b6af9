// Part of the stand-in for the CAD host's API, not in the real API: what the user does in the
// host's UI, as the host does it. Each model change runs in its own transaction named as the host
// names it, so add-ins see it through their updaters, FailuresProcessing and DocumentChanged. A
// host command runs its binding's BeforeExecuted handlers first (one may cancel it); Undo, posted
// by an add-in or run by the user, undoes the active document's last transaction; Exit asks the
// host to close. Deleting a shared parameter asks first: DialogBoxShowing (an add-in may answer),
// else the session's dialog answer, else Yes.
using System.Text.Json.Nodes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitStandIn;

public sealed partial class HostSession
{
    /// <summary>The id the stand-in's delete-parameter confirmation shows with.</summary>
    public const string DeleteParameterDialogId = "Dialog_StandIn_DeleteSharedParameter";

    /// <summary>A host command by its id: "ID_UNDO", a PostableCommand name ("Undo") or its number ("33032").</summary>
    public static RevitCommandId? FindCommand(string id)
    {
        var name = id.StartsWith("ID_", StringComparison.OrdinalIgnoreCase) ? id[3..] : id;
        if (int.TryParse(name, out var number)) return RevitCommandId.LookupPostableCommandId((PostableCommand)number);
        return Enum.TryParse<PostableCommand>(name, true, out var command) ? RevitCommandId.LookupPostableCommandId(command) : null;
    }

    /// <summary>The user starts a host command; false when an add-in's binding cancelled it.</summary>
    public bool RunHostCommand(RevitCommandId command)
    {
        if (!UIApplication.RunBoundCommand(command))
        {
            Print([$"[host] command {command.Name} cancelled by an add-in"]);
            return false;
        }
        Print([$"[host] command {command.Name}"]);
        CarryOut(command);
        return true;
    }

    public bool Delete(Document document, ICollection<ElementId> ids)
    {
        if (ids.Any(id => document.GetElement(id) is SharedParameterElement))
        {
            var answer = AnswerDialog(DeleteParameterDialogId, "Deleting a shared parameter removes its values from every element.", TaskDialogResult.Yes);
            Print([$"[dialog] {DeleteParameterDialogId}: answer {answer}"]);
            if (answer is not (TaskDialogResult.Yes or TaskDialogResult.Ok)) return false;
        }
        return Change(document, "Delete", () => document.Delete(ids));
    }

    /// <summary>Imports a CAD file (not linked) as an import instance named after it.</summary>
    public ElementId? ImportCad(Document document, string name)
    {
        ElementId? id = null;
        return Change(document, "Import CAD", () => id = document.Create(new JsonObject { ["class"] = "ImportInstance", ["name"] = name }).Id) ? id : null;
    }

    /// <summary>Explodes an import instance: it is replaced by two lines.</summary>
    public bool Explode(Document document, ElementId id)
    {
        if (document.GetElement(id) is not ImportInstance) throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " is not an import instance.");
        return Change(document, "Explode", () =>
        {
            document.Delete(id);
            for (var i = 0; i < 2; i++) document.Create(new JsonObject { ["name"] = "Line", ["category"] = "OST_Lines" });
        });
    }

    /// <summary>Replaces a dimension's text (one segment's, when a segment index is given).</summary>
    public bool OverrideDimensionText(Document document, ElementId id, string text, int? segment = null) =>
        Change(document, "Dimension Text", () =>
        {
            var dimension = document.GetElement(id) as Dimension ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " is not a dimension.");
            if (segment is { } index) dimension.Segments[index].ValueOverride = text;
            else dimension.ValueOverride = text;
        });

    public bool LoadFamily(Document document, string path)
    {
        var loaded = false;
        return Change(document, "Load Family", () => loaded = document.LoadFamily(path)) && loaded;
    }

    private bool Change(Document document, string name, Action change)
    {
        using var transaction = new Transaction(document, name);
        transaction.Start();
        change();
        var status = transaction.Commit();
        Print([$"[host] {name}: {status}"]);
        return status == TransactionStatus.Committed;
    }

    private void CarryOut(RevitCommandId command)
    {
        if (command.Name == RevitCommandId.LookupPostableCommandId(PostableCommand.ExitRevit).Name) ExitRequested = true;
        if (command.Name != RevitCommandId.LookupPostableCommandId(PostableCommand.Undo).Name) return;
        var undone = ActiveUIDocument?.Document.Undo();
        Print([undone is null ? "[host] nothing to undo" : "[host] undone: " + undone]);
    }
}
