// Stand-in for the CAD host's API: an element's shared parameters by GUID. The value lives in the
// element's "parameters" under the GUID text; the parameter exists when the model file gives the
// element a value there, or when the document binds a definition of that GUID to the element's
// category (then it starts without a value).
namespace Autodesk.Revit.DB;

public partial class Element
{
    public Parameter? get_Parameter(Guid guid)
    {
        var key = guid.ToString();
        if ((Data["parameters"] as System.Text.Json.Nodes.JsonObject)?.ContainsKey(key) == true) return Parameter.Shared(this, key);
        var iterator = Document.ParameterBindings.ForwardIterator();
        while (iterator.MoveNext())
        {
            var bound = iterator.Key switch
            {
                ExternalDefinition external => external.GUID == guid,
                InternalDefinition @internal => Document.GetElement(@internal.Id) is SharedParameterElement shared && shared.GuidValue == guid,
                _ => false,
            };
            if (bound && iterator.Current is ElementBinding binding && Category is { } category && binding.Categories.Contains(category))
                return Parameter.Shared(this, key);
        }
        return null;
    }
}
