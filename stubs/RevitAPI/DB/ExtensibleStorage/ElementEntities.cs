// Stand-in for the CAD host's API: the extensible-storage members of Element and the creation of a
// DataStorage element (see ExtensibleStorage.cs for where entities live in the element's state).
using System.Text.Json.Nodes;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB;

public partial class Element
{
    public Entity GetEntity(Schema schema)
    {
        var values = (Data["entities"] as JsonObject)?[schema.GUID.ToString()] as JsonObject;
        return values is null ? new Entity(null, new JsonObject()) : new Entity(schema, (JsonObject)values.DeepClone());
    }

    public void SetEntity(Entity entity)
    {
        Document.EnsureModifiable();
        if (!entity.IsValid()) throw new ArgumentException("The entity has no schema.", nameof(entity));
        if (Data["entities"] is not JsonObject entities) Data["entities"] = entities = new JsonObject();
        entities[entity.SchemaGUID.ToString()] = entity.Values.DeepClone();
    }

    public bool DeleteEntity(Schema schema)
    {
        Document.EnsureModifiable();
        return Data["entities"] is JsonObject entities && entities.Remove(schema.GUID.ToString());
    }

    public IList<Guid> GetEntitySchemaGuids() =>
        (Data["entities"] as JsonObject)?.Select(p => Guid.Parse(p.Key)).ToList() ?? [];
}

