// Stand-in for the CAD host's API (Autodesk.Revit.DB.ElementId): a 64-bit id compared by value.
namespace Autodesk.Revit.DB;

public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
{
    public ElementId(long id) { Value = id; }
    public ElementId(int id) { Value = id; }
    public ElementId(BuiltInParameter parameterId) { Value = (long)parameterId; }
    public ElementId(BuiltInCategory categoryId) { Value = (long)categoryId; }

    public static ElementId InvalidElementId { get; } = new(-1L);
    public long Value { get; }
    public int IntegerValue => (int)Value;
    public bool Equals(ElementId? other) => other is not null && other.Value == Value;
    public override bool Equals(object? obj) => obj is ElementId other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public int CompareTo(ElementId? other) => other is null ? 1 : Value.CompareTo(other.Value);
    public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    public static bool operator ==(ElementId? a, ElementId? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ElementId? a, ElementId? b) => !(a == b);
    public static bool operator <(ElementId a, ElementId b) => a.Value < b.Value;
    public static bool operator >(ElementId a, ElementId b) => a.Value > b.Value;
}

public class WorksetId : IEquatable<WorksetId>
{
    public WorksetId(int id) { IntegerValue = id; }
    public static WorksetId InvalidWorksetId { get; } = new(-1);
    public int IntegerValue { get; }
    public bool Equals(WorksetId? other) => other is not null && other.IntegerValue == IntegerValue;
    public override bool Equals(object? obj) => obj is WorksetId other && Equals(other);
    public override int GetHashCode() => IntegerValue;
    public override string ToString() => IntegerValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
    public static bool operator ==(WorksetId? a, WorksetId? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(WorksetId? a, WorksetId? b) => !(a == b);
}
