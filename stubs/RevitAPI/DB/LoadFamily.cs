// Stand-in for the CAD host's API (Document.LoadFamily): a family file is loaded into the open
// transaction's document as a Family named after the file with one FamilySymbol of the same name.
// The stand-in reads nothing from the file; it only has to exist. FamilyLoadingIntoDocument runs
// first (a handler may cancel the load), FamilyLoadedIntoDocument after it.
namespace Autodesk.Revit.DB;

public partial class Document
{
    public bool LoadFamily(string filename) => LoadFamily(filename, out _);

    /// <summary>False when an add-in cancelled the load or a family of that name is already loaded.</summary>
    public bool LoadFamily(string filename, out Family? family)
    {
        EnsureModifiable();
        family = null;
        if (!File.Exists(filename)) throw new Exceptions.ArgumentException("The family file " + filename + " does not exist.");
        var path = Path.GetFullPath(filename);
        var name = Path.GetFileNameWithoutExtension(path);
        if (AllElements().OfType<Family>().Any(f => f.Name == name)) return false;
        if (!Application.RaiseFamilyLoading(this, name, path)) return false;
        family = (Family)Create(new System.Text.Json.Nodes.JsonObject { ["class"] = "Family", ["name"] = name });
        Create(new System.Text.Json.Nodes.JsonObject { ["class"] = "FamilySymbol", ["name"] = name, ["family"] = family.Id.Value });
        Application.RaiseFamilyLoaded(this, name, path);
        return true;
    }
}
