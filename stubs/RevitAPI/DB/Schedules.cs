// Stand-in for the CAD host's API (schedule definitions): a ViewSchedule's category, fields and
// filters are kept in the view's JSON state under "schedule" (body row heights under "rowHeights"):
//   {"category": -2000151, "fields": [{"parameterId": 5001, "heading": "Mark"}],
//    "filters": [{"field": 0, "type": "Equal", "value": "Roof"}]}
// A field's id is its position in "fields". The stand-in computes no table from them.
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB
{
    public enum ScheduleFieldType { Instance, ElementType }

    public enum SectionType { Header, Body, Summary, Footer }

    /// <summary>A schedule's table; only the body's row heights are kept ("rowHeights" in the view's state).</summary>
    public class TableData
    {
        private readonly ViewSchedule _schedule;
        internal TableData(ViewSchedule schedule) { _schedule = schedule; }
        public TableSectionData GetSectionData(SectionType sectionType) => new(_schedule, sectionType);
    }

    public class TableSectionData
    {
        private readonly ViewSchedule _schedule;
        private readonly SectionType _section;
        internal TableSectionData(ViewSchedule schedule, SectionType section) { _schedule = schedule; _section = section; }

        private JsonObject Heights => _schedule.Data["rowHeights"] as JsonObject ?? (JsonObject)(_schedule.Data["rowHeights"] = new JsonObject());

        public double GetRowHeight(int row) => Model.Num(Heights, $"{_section}:{row}");

        public void SetRowHeight(int row, double height)
        {
            _schedule.Document.EnsureModifiable();
            Heights[$"{_section}:{row}"] = height;
        }
    }

    public enum ScheduleFilterType { Equal, NotEqual, GreaterThan, LessThan, Contains }

    public class ScheduleFieldId
    {
        public ScheduleFieldId(int integerValue) { IntegerValue = integerValue; }
        public int IntegerValue { get; }
        public override bool Equals(object? obj) => obj is ScheduleFieldId o && o.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
    }

    public class SchedulableField
    {
        public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) { FieldType = fieldType; ParameterId = parameterId; }
        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
    }

    public class ScheduleField
    {
        private readonly JsonObject _data;
        internal ScheduleField(JsonObject data, int index) { _data = data; FieldId = new ScheduleFieldId(index); }
        public ScheduleFieldId FieldId { get; }
        public ElementId ParameterId => Model.Id(_data, "parameterId");
        public string ColumnHeading { get => Model.Str(_data, "heading") ?? string.Empty; set => _data["heading"] = value; }
    }

    public class ScheduleFilter
    {
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType, JsonValue.Create(value)) { }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, int value) : this(fieldId, filterType, JsonValue.Create(value)) { }

        private ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, JsonNode? value)
        {
            FieldId = fieldId;
            FilterType = filterType;
            Value = value;
        }

        public ScheduleFieldId FieldId { get; }
        public ScheduleFilterType FilterType { get; }
        internal JsonNode? Value { get; }
        public bool IsStringValue => Value is JsonValue v && v.TryGetValue<string>(out _);
        public string GetStringValue() => Value is JsonValue v && v.TryGetValue<string>(out var s) ? s : string.Empty;
        public int GetIntegerValue() => Value is JsonValue v && v.TryGetValue<int>(out var i) ? i : 0;
    }

    public class ScheduleDefinition
    {
        private readonly ViewSchedule _schedule;
        internal ScheduleDefinition(ViewSchedule schedule) { _schedule = schedule; }

        private JsonObject Data => _schedule.Data["schedule"] as JsonObject ?? throw new Exceptions.InvalidOperationException("The view is not a schedule.");
        private JsonArray Array(string key) => Data[key] as JsonArray ?? (JsonArray)(Data[key] = new JsonArray());

        public ElementId CategoryId => Model.Id(Data, "category");
        public int GetFieldCount() => Array("fields").Count;
        public ScheduleField GetField(int index) => new((JsonObject)Array("fields")[index]!, index);
        public ScheduleField GetField(ScheduleFieldId fieldId) => GetField(fieldId.IntegerValue);

        public ScheduleField AddField(SchedulableField field)
        {
            _schedule.Document.EnsureModifiable();
            var fields = Array("fields");
            fields.Add(new JsonObject { ["parameterId"] = field.ParameterId.Value, ["type"] = field.FieldType.ToString() });
            return GetField(fields.Count - 1);
        }

        public void ClearFields()
        {
            _schedule.Document.EnsureModifiable();
            Data["fields"] = new JsonArray();
            Data["filters"] = new JsonArray();
        }

        public int GetFilterCount() => Array("filters").Count;

        public ScheduleFilter GetFilter(int index)
        {
            var f = (JsonObject)Array("filters")[index]!;
            var id = new ScheduleFieldId((int)Model.Num(f, "field"));
            var type = Model.EnumOr(f, "type", ScheduleFilterType.Equal);
            return f["value"] is JsonValue v && v.TryGetValue<string>(out var s) ? new ScheduleFilter(id, type, s) : new ScheduleFilter(id, type, (int)Model.Num(f, "value"));
        }

        public void AddFilter(ScheduleFilter filter)
        {
            _schedule.Document.EnsureModifiable();
            Array("filters").Add(new JsonObject
            {
                ["field"] = filter.FieldId.IntegerValue,
                ["type"] = filter.FilterType.ToString(),
                ["value"] = filter.Value?.DeepClone(),
            });
        }
    }
}
