// Stand-in for the CAD host's API (parameter definitions, bindings and the shared parameter
// file): each document's binding map (definition to instance or type binding over categories) is
// held in memory (binding a shared parameter file's definition adds its SharedParameterElement to
// the model, as the host does); the shared parameter file is the path the application is told, and
// the definitions created through it live as long as the session.
using System.Collections;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId ?? throw new Exceptions.ArgumentNullException(nameof(typeId)); }
        public string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        public override bool Equals(object? obj) => obj is ForgeTypeId o && o.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
    }

    public partial class Definition
    {
        private readonly ForgeTypeId? _dataType;
        private readonly ForgeTypeId? _groupTypeId;

        internal Definition(string name, ForgeTypeId dataType, ForgeTypeId groupTypeId)
        {
            Name = name;
            _dataType = dataType;
            _groupTypeId = groupTypeId;
        }

        public ForgeTypeId GetDataType() => _dataType ?? new ForgeTypeId(string.Empty);
        public ForgeTypeId GetGroupTypeId() => _groupTypeId ?? new ForgeTypeId(string.Empty);
    }

    /// <summary>The definition of a parameter held by the document (a SharedParameterElement's).</summary>
    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ElementId id, ForgeTypeId dataType, ForgeTypeId groupTypeId)
            : base(name, dataType, groupTypeId) { Id = id; }

        public ElementId Id { get; }
    }

    /// <summary>A definition from a shared parameter file, named by its GUID.</summary>
    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid, ForgeTypeId dataType)
            : base(name, dataType, new ForgeTypeId(string.Empty)) { GUID = guid; }

        public Guid GUID { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        public string Name { get; }
        public ForgeTypeId Type { get; }
        public Guid? GUID { get; set; }
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class TypeBinding : ElementBinding
    {
        internal TypeBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>A document's parameter bindings; a definition is matched by its name.</summary>
    public class BindingMap : IEnumerable
    {
        private readonly List<(Definition Key, Binding Value, ForgeTypeId? Group)> _items = [];
        private readonly Document _document;
        internal BindingMap(Document document) { _document = document; }

        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;

        public bool Contains(Definition key) => IndexOf(key) >= 0;

        public Binding? get_Item(Definition key) => IndexOf(key) is var i and >= 0 ? _items[i].Value : null;

        public bool Insert(Definition key, Binding item) => Insert(key, item, null);

        /// <summary>
        /// Insert, ReInsert and Remove here never check for an open transaction, unlike Revit,
        /// which throws when a binding map is changed outside one.
        /// </summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId? parameterGroup)
        {
            if (Contains(key)) return false;
            if (key is ExternalDefinition external && SharedParameterElement.Lookup(_document, external.GUID) is null)
                _document.Create(new System.Text.Json.Nodes.JsonObject { ["class"] = "SharedParameterElement", ["name"] = external.Name, ["guid"] = external.GUID.ToString(), ["dataType"] = external.GetDataType().TypeId });
            _items.Add((key, item, parameterGroup));
            return true;
        }

        public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, null);

        public bool ReInsert(Definition key, Binding item, ForgeTypeId? parameterGroup)
        {
            var i = IndexOf(key);
            if (i < 0) return false;
            _items[i] = (_items[i].Key, item, parameterGroup ?? _items[i].Group);
            return true;
        }

        public bool Remove(Definition key)
        {
            var i = IndexOf(key);
            if (i >= 0) _items.RemoveAt(i);
            return i >= 0;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new(_items.Select(p => (p.Key, p.Value)).ToList());

        public IEnumerator GetEnumerator() => _items.Select(p => p.Value).GetEnumerator();

        private int IndexOf(Definition key) => _items.FindIndex(p => string.Equals(p.Key.Name, key.Name, StringComparison.Ordinal));
    }

    public class DefinitionBindingMapIterator : IEnumerator
    {
        private readonly List<(Definition Key, Binding Value)> _items;
        private int _index = -1;

        internal DefinitionBindingMapIterator(List<(Definition Key, Binding Value)> items) { _items = items; }

        public Definition? Key => _index >= 0 && _index < _items.Count ? _items[_index].Key : null;
        public object? Current => _index >= 0 && _index < _items.Count ? _items[_index].Value : null;
        public bool MoveNext() => ++_index < _items.Count;
        public void Reset() => _index = -1;
    }

    public partial class Category
    {
        public static Category? GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.Lookup(categoryId);
    }

    public partial class Document
    {
        private BindingMap? _parameterBindings;

        public BindingMap ParameterBindings => _parameterBindings ??= new BindingMap(this);
    }

    /// <summary>A shared parameter file opened through the application: its groups and their definitions.</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string filename) { Filename = filename; }
        public string Filename { get; }
        /// <summary>
        /// The file's contents are never read: every DefinitionFile starts with no groups, and
        /// OpenSharedParameterFile builds a new one on each call, whereas Revit loads the groups
        /// and definitions the file holds.
        /// </summary>
        public DefinitionGroups Groups { get; } = new();
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly List<DefinitionGroup> _items = [];

        public DefinitionGroup Create(string name)
        {
            var group = new DefinitionGroup(name);
            _items.Add(group);
            return group;
        }

        public DefinitionGroup? get_Item(string name) => _items.FirstOrDefault(g => g.Name == name);
        public IEnumerator<DefinitionGroup> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public Definitions Definitions { get; } = new();
    }

    public class Definitions : IEnumerable<Definition>
    {
        private readonly List<Definition> _items = [];

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            // The definition is kept in memory only, whereas Revit's Definitions.Create also
            // writes it into the shared parameter file.
            var definition = new ExternalDefinition(options.Name, options.GUID ?? Guid.NewGuid(), options.Type);
            _items.Add(definition);
            return definition;
        }

        public Definition? get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);
        public int Size => _items.Count;
        public IEnumerator<Definition> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.Creation
{
    /// <summary>The application's factory for the objects that are not elements.</summary>
    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new(categories);
        public TypeBinding NewTypeBinding(CategorySet categories) => new(categories);
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public Autodesk.Revit.Creation.Application Create { get; } = new();

        /// <summary>The shared parameter file the session uses; OpenSharedParameterFile reads this path.</summary>
        public string SharedParametersFilename { get; set; } = string.Empty;

        /// <summary>Null when no file is set or the file is missing, as the host answers.</summary>
        public DefinitionFile? OpenSharedParameterFile() =>
            string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)
                ? null
                : new DefinitionFile(SharedParametersFilename);
    }
}
