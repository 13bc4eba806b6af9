// Stand-in for the CAD host's API: the project information element and the workset collector,
// read from the stand-in's JSON model file (format in ModelFile.cs).
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB;

public enum WorksetKind { OtherWorkset, UserWorkset, FamilyWorkset, StandardWorkset, ViewWorkset }

/// <summary>The model's one project information element (class "ProjectInfo"); its "uniqueId" is the project's id.</summary>
public class ProjectInfo : Element
{
    internal ProjectInfo(Document document, JsonObject data) : base(document, data) { }
}

/// <summary>The worksets the model file lists under "worksets", filtered by kind.</summary>
public class FilteredWorksetCollector : IEnumerable<Workset>
{
    private IEnumerable<Workset> _worksets;

    public FilteredWorksetCollector(Document document)
    {
        var table = document.GetWorksetTable();
        _worksets = (document.Root["worksets"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(w => table.GetWorkset(new WorksetId(w["id"]!.GetValue<int>()))).ToList();
    }

    public FilteredWorksetCollector OfKind(WorksetKind kind)
    {
        _worksets = _worksets.Where(w => w.Kind == kind);
        return this;
    }

    public IList<Workset> ToWorksets() => _worksets.ToList();
    public IEnumerator<Workset> GetEnumerator() => _worksets.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
