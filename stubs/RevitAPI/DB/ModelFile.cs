// Stand-in for the CAD host's API: the loader and writer of the stand-in's JSON model file, which
// takes the place of the host's model files. The format is the stand-in's own:
//
// {
//   "_about": "...",                   ignored (a note on what the file is)
//   "title": "Sample",                 document title (else the file name)
//   "isWorkshared": false, "isReadOnly": false,
//   "activeView": 200,                 id of the view active when the model opens
//   "worksets": [{"id": 1, "name": "Shared Levels", "visibleByDefault": true, "isOpen": true, "kind": "UserWorkset"}],
//   "isModelInCloud": false, "cloudPath": "...", "centralPath": "...",
//   "categories": [{"id": -9000001, "name": "My Category", "type": "Model"}],   extra categories
//   "elements": [ {element}, ... ]
// }
//
// An element is one object; "id" and "class" are read first. "class" is Element (default), Wall,
// FamilyInstance, ElementType, Level, Phase, PhaseFilter, DesignOption, RevitLinkType,
// RevitLinkInstance, IndependentTag, TextElement, TextNote, ParameterFilterElement,
// SelectionFilterElement, DataStorage, View, View3D, ViewPlan, ViewSection, ViewSheet,
// ViewDrafting, ViewSchedule or ProjectInfo (its "uniqueId" is the project's id). Keys an element may have:
//   "name", "category" (a BuiltInCategory text such as "OST_Walls", a category id or name),
//   "type" (type id), "level" (level id), "host" (host id), "ownerView" (view id: view-specific),
//   "bbox": {"min":[x,y,z],"max":[x,y,z]} (feet), "location": {"point":[x,y,z]} or {"curve":[[..],[..]]},
//   "phaseCreated"/"phaseDemolished" (phase ids), "designOption" (id), "workset" (id),
//   "geometryLevels": ["Fine"] (detail levels at which it draws; default all),
//   "parameters": {"Comments": "text", "Sill Height": 3.0, "Count": 2, "Ref": {"id": 12}},
//   Level: "elevation"; Phase: "sequence"; PhaseFilter: "presentations": {"Existing":"DontShow"};
//   DesignOption: "primary", "optionSet"; SelectionFilterElement: "elements": [ids];
//   ParameterFilterElement: "categories": [..], "rules": [{"parameter":"Comments","equals":"x"}];
//   View*: "viewType" (ViewType text), "isTemplate", "template" (id), "nonControlled" (parameter
//     names), "scale", "detailLevel", "discipline", "displayStyle", "origin"/"viewDirection"/
//     "upDirection"/"rightDirection", "hidden": [ids], "hiddenCategories": [categories],
//     "overrides": {"<id>": {"projectionLinePatternId": -3, "cutLinePatternId": -3, "halftone": true}},
//     "filters": [{"id": 500, "visible": false, "enabled": true, "overrides": {..}}],
//     "phase", "phaseFilter" (ids), "cropBoxActive", "cropBox": {"min","max" (+"origin","basisX/Y/Z")},
//     "worksetVisibility": {"<worksetId>": "Hidden"}, "temporaryHidden"/"temporaryIsolated": [ids],
//     "temporaryHiddenCategories"/"temporaryIsolatedCategories": [category ids];
//   View3D: "sectionBoxActive", "sectionBox"; ViewPlan: "level" (its level), "viewRange":
//     {"topClipPlane"|"cutPlane"|"bottomClipPlane"|"viewDepthPlane": {"level": "current"|"above"|
//      "below"|"unlimited"|<level id>, "offset": feet}}.
// Saving writes the same form back, with every element's current state.
using System.Text.Json;
using System.Text.Json.Nodes;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB;

public static class ModelFile
{
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    internal static JsonObject Parse(string path) =>
        JsonNode.Parse(File.ReadAllText(path), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })
            ?.AsObject() ?? throw new Exceptions.ArgumentException("The model file " + path + " is empty.");

    /// <summary>Round-tripped through text so its numbers read like a loaded file's (any numeric type).</summary>
    internal static JsonObject Empty() => JsonNode.Parse(new JsonObject
    {
        ["elements"] = new JsonArray(
            new JsonObject { ["id"] = 1, ["class"] = "Level", ["name"] = "Level 1", ["elevation"] = 0.0 },
            new JsonObject { ["id"] = 2, ["class"] = "Phase", ["name"] = "New Construction", ["sequence"] = 1 },
            new JsonObject { ["id"] = 3, ["class"] = "ViewPlan", ["name"] = "Level 1", ["level"] = 1, ["phase"] = 2 }),
        ["activeView"] = 3,
    }.ToJsonString())!.AsObject();

    internal static Document Read(Application application, string path)
    {
        if (!File.Exists(path)) throw new Exceptions.ArgumentException("The model file " + path + " does not exist.");
        return new Document(application, Parse(path), Path.GetFullPath(path));
    }

    internal static void Write(Document document, string path)
    {
        var root = (JsonObject)document.Root.DeepClone();
        root["elements"] = document.ElementsJson();
        File.WriteAllText(path, root.ToJsonString(Indented));
    }
}
