// Stand-in for the CAD host's API (schedule definitions): a ViewSchedule's category, fields and
// filters are kept in the view's JSON state under "schedule" (body row heights under "rowHeights"):
//   {"category": -2000151, "fields": [{"parameterId": 5001, "heading": "Mark", "hidden": false, "width": 0.1}],
//    "filters": [{"field": 0, "type": "Equal", "value": "Roof"}]}
// A field's id is its position in "fields". The table is computed from them each time it is read:
// the header is the schedule's name (merged over every column) and a row of the visible fields'
// headings; the body has one row per element of the category that passes every filter, in id order,
// each cell the shared parameter's value (lengths in the document's unit); no summary.
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB
{
    public enum ScheduleFieldType { Instance, ElementType }

    public enum SectionType { Header, Body, Summary, Footer }

    public enum HorizontalAlignmentStyle { Left, Center, Right }

    public enum VerticalAlignmentStyle { Top, Middle, Bottom }

    /// <summary>A schedule's table, computed from its definition; only the row heights are kept ("rowHeights" in the view's state).</summary>
    public class TableData
    {
        private readonly ViewSchedule _schedule;
        internal TableData(ViewSchedule schedule) { _schedule = schedule; }
        public TableSectionData GetSectionData(SectionType sectionType) => new(_schedule, sectionType);
    }

    public class TableSectionData
    {
        /// <summary>Column width of a field that gives none, in feet.</summary>
        private const double DefaultColumnWidth = 1.0 / 12;
        private readonly ViewSchedule _schedule;
        private readonly SectionType _section;
        internal TableSectionData(ViewSchedule schedule, SectionType section) { _schedule = schedule; _section = section; }

        private JsonObject Heights => _schedule.Data["rowHeights"] as JsonObject ?? (JsonObject)(_schedule.Data["rowHeights"] = new JsonObject());
        private List<ScheduleField> Fields => ScheduleTable.VisibleFields(_schedule.Definition);
        private List<string[]> Rows => ScheduleTable.Rows(_schedule, _section);

        /// <summary>
        /// HideSection is always false and cannot be set in this stub, whereas Revit lets it be set
        /// to hide or show the section.
        /// </summary>
        public bool HideSection => false;
        public bool NeedsRefresh => false;
        public void RefreshData() { }
        public int NumberOfRows => Rows.Count;
        public int NumberOfColumns => Rows.Count == 0 ? 0 : Fields.Count;
        public int FirstRowNumber => 0;
        public int LastRowNumber => NumberOfRows - 1;
        public int FirstColumnNumber => 0;
        public int LastColumnNumber => NumberOfColumns - 1;
        public string GetCellText(int row, int column) => Rows[row][column];

        /// <summary>Body rows share the height set on the first one unless their own is set.</summary>
        public double GetRowHeight(int row) =>
            Heights.ContainsKey($"{_section}:{row}") || _section != SectionType.Body ? Model.Num(Heights, $"{_section}:{row}") : Model.Num(Heights, $"{_section}:0");

        public void SetRowHeight(int row, double height)
        {
            _schedule.Document.EnsureModifiable();
            Heights[$"{_section}:{row}"] = height;
        }

        public double GetColumnWidth(int column) => Fields[column].Width is var w && w > 0 ? w : DefaultColumnWidth;

        /// <summary>The header's title row is one cell over every column; any other cell is merged with itself only.</summary>
        public TableMergedCell GetMergedCell(int row, int column) =>
            _section == SectionType.Header && row == 0 ? new TableMergedCell(0, 0, 0, LastColumnNumber) : new TableMergedCell(row, column, row, column);

        /// <summary>The spec of a body cell's parameter; header cells have none.</summary>
        public ForgeTypeId GetCellSpec(int row, int column) =>
            _section == SectionType.Body && _schedule.Document.GetElement(Fields[column].ParameterId) is SharedParameterElement shared
                ? shared.GetDefinition().GetDataType() : new ForgeTypeId(string.Empty);

        /// <summary>Every cell has the table's plain style: no colours, borders or font overrides.</summary>
        public TableCellStyle GetTableCellStyle(int row, int column) => new();
    }

    public class TableMergedCell
    {
        public TableMergedCell(int top, int left, int bottom, int right) { Top = top; Left = left; Bottom = bottom; Right = right; }
        public int Top { get; }
        public int Left { get; }
        public int Bottom { get; }
        public int Right { get; }
    }

    public class TableCellStyle
    {
        public Color BackgroundColor { get; } = Color.InvalidColorValue;
        public Color TextColor { get; } = Color.InvalidColorValue;
        public ElementId BorderTopLineStyle { get; } = ElementId.InvalidElementId;
        public ElementId BorderBottomLineStyle { get; } = ElementId.InvalidElementId;
        public ElementId BorderLeftLineStyle { get; } = ElementId.InvalidElementId;
        public ElementId BorderRightLineStyle { get; } = ElementId.InvalidElementId;
        public string? FontName => null;
        public double TextSize => 0;
        public bool IsFontBold => false;
        public bool IsFontItalic => false;
        public bool IsFontUnderline => false;
        public HorizontalAlignmentStyle FontHorizontalAlignment => HorizontalAlignmentStyle.Left;
        public VerticalAlignmentStyle FontVerticalAlignment => VerticalAlignmentStyle.Middle;
    }

    /// <summary>The cells of a schedule's sections, computed from its definition over the document's elements.</summary>
    internal static class ScheduleTable
    {
        public static List<ScheduleField> VisibleFields(ScheduleDefinition definition) =>
            Enumerable.Range(0, definition.GetFieldCount()).Select(definition.GetField).Where(f => !f.IsHidden).ToList();

        public static List<string[]> Rows(ViewSchedule schedule, SectionType section)
        {
            var definition = schedule.Definition;
            var fields = VisibleFields(definition);
            if (section == SectionType.Header)
                return [fields.Select((_, i) => i == 0 ? schedule.Name : string.Empty).ToArray(), fields.Select(f => f.ColumnHeading).ToArray()];
            if (section != SectionType.Body)
                return [];
            var filters = Enumerable.Range(0, definition.GetFilterCount()).Select(definition.GetFilter).ToList();
            return new FilteredElementCollector(schedule.Document).OfCategoryId(definition.CategoryId).WhereElementIsNotElementType()
                .OrderBy(e => e.Id.Value)
                .Where(e => filters.All(f => Passes(Value(e, definition.GetField(f.FieldId)), f)))
                .Select(e => fields.Select(f => Text(e, f)).ToArray())
                .ToList();
        }

        private static Parameter? Value(Element element, ScheduleField field) =>
            element.Document.GetElement(field.ParameterId) is SharedParameterElement shared ? element.get_Parameter(shared.GuidValue) : null;

        private static bool Passes(Parameter? value, ScheduleFilter filter)
        {
            if (value is null || !value.HasValue) return filter.FilterType == ScheduleFilterType.NotEqual;
            int order = filter.IsStringValue
                ? string.Compare(value.AsString() ?? value.AsValueString(), filter.GetStringValue(), StringComparison.Ordinal)
                : value.AsInteger().CompareTo(filter.GetIntegerValue());
            return filter.FilterType switch
            {
                ScheduleFilterType.Equal => order == 0,
                ScheduleFilterType.NotEqual => order != 0,
                ScheduleFilterType.GreaterThan => order > 0,
                ScheduleFilterType.LessThan => order < 0,
                _ => (value.AsString() ?? value.AsValueString()).Contains(filter.GetStringValue(), StringComparison.Ordinal),
            };
        }

        /// <summary>A cell's text: a length in the document's unit, else the parameter's value text.</summary>
        private static string Text(Element element, ScheduleField field)
        {
            var value = Value(element, field);
            if (value is null || !value.HasValue) return string.Empty;
            if (element.Document.GetElement(field.ParameterId) is SharedParameterElement shared && shared.GetDefinition().GetDataType().Equals(SpecTypeId.Length))
                return UnitFormatUtils.Format(element.Document.GetUnits(), SpecTypeId.Length, value.AsDouble(), false);
            return value.AsValueString();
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
        /// <summary>
        /// Setting the heading calls no EnsureModifiable, so it succeeds outside a transaction,
        /// unlike Revit, which throws when a document is changed with no open transaction.
        /// </summary>
        public string ColumnHeading { get => Model.Str(_data, "heading") ?? string.Empty; set => _data["heading"] = value; }
        public bool IsHidden => Model.Bool(_data, "hidden");
        internal double Width => Model.Num(_data, "width");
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
            var id = new ScheduleFieldId(f["field"]!.GetValue<int>());
            var type = Model.EnumOr(f, "type", ScheduleFilterType.Equal);
            return f["value"] is JsonValue v && v.TryGetValue<string>(out var s) ? new ScheduleFilter(id, type, s) : new ScheduleFilter(id, type, f["value"]!.GetValue<int>());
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
