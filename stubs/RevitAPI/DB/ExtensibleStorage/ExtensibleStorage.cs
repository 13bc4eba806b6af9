// Stand-in for the CAD host's API (Autodesk.Revit.DB.ExtensibleStorage): schemas, fields and entities
// kept in the element's JSON state, so transactions snapshot and roll them back with the element and
// the model file carries them. In the model file an element holds its entities under "entities":
//   "entities": {"<schema guid>": {"<field name>": value, ...}}
// A schema is registered in memory by SchemaBuilder.Finish (the host keeps them per session); values
// are strings, numbers, booleans or Guids (stored as text).
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB.ExtensibleStorage;

public enum AccessLevel { Public, Vendor, Application }

public sealed class Field
{
    internal Field(string name, Type valueType) { FieldName = name; ValueType = valueType; }
    public string FieldName { get; }
    public Type ValueType { get; }
}

public sealed class FieldBuilder
{
    internal FieldBuilder(string name, Type valueType) { Name = name; ValueType = valueType; }
    internal string Name { get; }
    internal Type ValueType { get; }
    public FieldBuilder SetDocumentation(string documentation) => this;
}

public sealed class Schema
{
    private static readonly Dictionary<Guid, Schema> Registered = new();
    private readonly Dictionary<string, Field> _fields;

    internal Schema(Guid guid, string name, IEnumerable<Field> fields)
    {
        GUID = guid;
        SchemaName = name;
        _fields = fields.ToDictionary(f => f.FieldName, StringComparer.Ordinal);
    }

    public Guid GUID { get; }
    public string SchemaName { get; }
    /// <summary>
    /// This is fixed at true here, unlike the host, where an erased schema is no longer valid.
    /// </summary>
    public bool IsValidObject => true;

    public static Schema? Lookup(Guid guid)
    {
        lock (Registered) return Registered.GetValueOrDefault(guid);
    }

    public Field? GetField(string name) => _fields.GetValueOrDefault(name);
    public IList<Field> ListFields() => _fields.Values.ToList();

    internal static Schema Register(Schema schema)
    {
        lock (Registered) return Registered.TryAdd(schema.GUID, schema) ? schema : Registered[schema.GUID];
    }
}

public sealed class SchemaBuilder
{
    private readonly Guid _guid;
    private readonly List<FieldBuilder> _fields = [];
    private string _name = "Schema";

    public SchemaBuilder(Guid guid) { _guid = guid; }

    public SchemaBuilder SetSchemaName(string name) { _name = name; return this; }
    /// <summary>
    /// Access levels and the vendor id are ignored, so any code may read and write every entity,
    /// unlike the host, which enforces them.
    /// </summary>
    public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
    public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
    public SchemaBuilder SetVendorId(string vendorId) => this;
    public SchemaBuilder SetDocumentation(string documentation) => this;

    public FieldBuilder AddSimpleField(string name, Type valueType)
    {
        var field = new FieldBuilder(name, valueType);
        _fields.Add(field);
        return field;
    }

    public Schema Finish() => Schema.Register(new Schema(_guid, _name, _fields.Select(f => new Field(f.Name, f.ValueType))));
}

public sealed class Entity
{
    internal readonly JsonObject Values;

    public Entity(Schema schema) : this(schema, new JsonObject()) { }

    internal Entity(Schema? schema, JsonObject values) { Schema = schema; Values = values; }

    public Schema? Schema { get; }
    public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
    public bool IsValid() => Schema is not null;

    public void Set<T>(string fieldName, T value)
    {
        // Unlike the host, the value's type is not checked against the field's declared type. A
        // mismatched value is stored as given and may throw only when Get<T> reads it back as
        // another type.
        var field = Schema?.GetField(fieldName) ?? throw new ArgumentException($"No field '{fieldName}' in the schema.", nameof(fieldName));
        Values[field.FieldName] = value switch
        {
            null => null,
            Guid g => JsonValue.Create(g.ToString()),
            ElementId id => JsonValue.Create(id.Value),
            _ => JsonValue.Create(value),
        };
    }

    public T Get<T>(string fieldName)
    {
        if (Schema?.GetField(fieldName) is null) throw new ArgumentException($"No field '{fieldName}' in the schema.", nameof(fieldName));
        var node = Values[fieldName];
        if (node is null) return typeof(T) == typeof(string) ? (T)(object)string.Empty : default!;
        if (typeof(T) == typeof(Guid)) return (T)(object)Guid.Parse(node.GetValue<string>());
        if (typeof(T) == typeof(ElementId)) return (T)(object)new ElementId(node.GetValue<long>());
        return node.GetValue<T>();
    }
}

