/*
 * Holds one segment's fourteen values in mutable fields, exposed through paired get/set methods
 * and a Description property. Value equality compares every field with the default comparers, and
 * GetHashCode folds the same fields in the same order, so items with equal contents are equal and
 * hash alike. Clone uses a private copy constructor, Deconstruct returns all fields as out values,
 * and ToString builds text from StringTable pieces and the field values. Any setter changes the
 * hash, so an item must not be changed while it sits in a hash-based collection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Lormetra.Segments.Domain.ValueObjects;
using Resources;

namespace Contracts;

/// <summary>
/// Sealed, so EqualityContract is always typeof(SegmentItem) and equality never has to deal with
/// derived types.
/// </summary>
public sealed class SegmentItem : IEquatable<SegmentItem>
{
    /// <summary>
    /// The id is compared in Equals like every other field, so two items with the same id are still
    /// unequal if any other field differs.
    /// </summary>
    private Guid _id;
    private long _sequence;
    private Guid _typeId;
    private string _mark;
    private string _description;
    private double _width;
    private string _category;
    private SegmentColor _color;
    private bool _isHidden;
    /// <summary>
    /// _start and _end are stored as given; neither the constructor nor SetStart/SetEnd checks
    /// their order, so start may exceed end.
    /// </summary>
    private double _start;
    private double _end;
    private bool _isIncludedInSchedule;
    private string _scheduleGroup;
    private Point3D _position;

    /// <summary>
    /// Stores each argument unchanged, with no validation; null strings are accepted and compare
    /// equal to other nulls in Equals.
    /// </summary>
    public SegmentItem(
        Guid id,
        long sequence,
        Guid typeId,
        string mark,
        string description,
        double width,
        string category,
        SegmentColor color,
        bool isHidden,
        double start,
        double end,
        bool isIncludedInSchedule,
        string scheduleGroup,
        Point3D position)
    {
        _id = id;
        _sequence = sequence;
        _typeId = typeId;
        _mark = mark;
        _description = description;
        _width = width;
        _category = category;
        _color = color;
        _isHidden = isHidden;
        _start = start;
        _end = end;
        _isIncludedInSchedule = isIncludedInSchedule;
        _scheduleGroup = scheduleGroup;
        _position = position;
    }

    /// <summary>
    /// Copies each field one by one for Clone; strings end up shared between both items, which is
    /// harmless because strings are immutable, and later setters on either item leave the other
    /// untouched.
    /// </summary>
    private SegmentItem(SegmentItem original)
    {
        _id = original._id;
        _sequence = original._sequence;
        _typeId = original._typeId;
        _mark = original._mark;
        _description = original._description;
        _width = original._width;
        _category = original._category;
        _color = original._color;
        _isHidden = original._isHidden;
        _start = original._start;
        _end = original._end;
        _isIncludedInSchedule = original._isIncludedInSchedule;
        _scheduleGroup = original._scheduleGroup;
        _position = original._position;
    }

    /// <summary>
    /// Mixed into the hash and checked in Equals; for this sealed class it is always the same Type.
    /// </summary>
    private Type EqualityContract => typeof(SegmentItem);

    public Guid GetId() => _id;

    public void SetId(Guid value) => _id = value;

    public long GetSequence() => _sequence;

    public void SetSequence(long value) => _sequence = value;

    public Guid GetTypeId() => _typeId;

    public void SetTypeId(Guid value) => _typeId = value;

    public string GetMark() => _mark;

    public void SetMark(string value) => _mark = value;

    /// <summary>
    /// The only member exposed as a property; PrintMembers and Deconstruct read it through this
    /// property rather than through the field.
    /// </summary>
    public string Description
    {
        get => _description;
        set => _description = value;
    }

    public double GetWidth() => _width;

    public void SetWidth(double value) => _width = value;

    public string GetCategory() => _category;

    public void SetCategory(string value) => _category = value;

    public SegmentColor GetColor() => _color;

    public void SetColor(SegmentColor value) => _color = value;

    public bool GetIsHidden() => _isHidden;

    public void SetIsHidden(bool value) => _isHidden = value;

    public double GetStart() => _start;

    public void SetStart(double value) => _start = value;

    public double GetEnd() => _end;

    public void SetEnd(double value) => _end = value;

    public bool GetIsIncludedInSchedule() => _isIncludedInSchedule;

    public void SetIsIncludedInSchedule(bool value) => _isIncludedInSchedule = value;

    public string GetScheduleGroup() => _scheduleGroup;

    public void SetScheduleGroup(string value) => _scheduleGroup = value;

    public Point3D GetPosition() => _position;

    public void SetPosition(Point3D value) => _position = value;

    /// <summary>
    /// Writes two StringTable texts, then the member list, then a space and a closing brace;
    /// PrintMembers always returns true, so the space is always written.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(StringTable.StringAt618());
        builder.Append(StringTable.CachedText034());
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Calls EnsureSufficientExecutionStack first, which throws InsufficientExecutionStackException
    /// when the stack is nearly exhausted, then writes each field after its StringTable label in
    /// declaration order. A null string field appends nothing, so its label is followed directly by
    /// the next label.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.StringAt533());
        builder.Append(GetId().ToString());
        builder.Append(StringTable.StringAt619());
        builder.Append(GetSequence().ToString());
        builder.Append(StringTable.StringAt620());
        builder.Append(GetTypeId().ToString());
        builder.Append(StringTable.StringAt569());
        builder.Append(GetMark());
        builder.Append(StringTable.StringAt471());
        builder.Append(Description);
        builder.Append(StringTable.StringAt435());
        builder.Append(GetWidth().ToString());
        builder.Append(StringTable.StringAt436());
        builder.Append(GetCategory());
        builder.Append(StringTable.StringAt598());
        builder.Append(GetColor().ToString());
        builder.Append(StringTable.StringAt621());
        builder.Append(GetIsHidden().ToString());
        builder.Append(StringTable.StringAt622());
        builder.Append(GetStart().ToString());
        builder.Append(StringTable.StringAt623());
        builder.Append(GetEnd().ToString());
        builder.Append(StringTable.StringAt624());
        builder.Append(GetIsIncludedInSchedule().ToString());
        builder.Append(StringTable.StringAt476());
        builder.Append(GetScheduleGroup());
        builder.Append(StringTable.StringAt625());
        builder.Append(GetPosition().ToString());
        return true;
    }

    public static bool operator !=(SegmentItem left, SegmentItem right) => !(left == right);

    /// <summary>
    /// Reference equality first covers the same instance and the both-null case; otherwise a null
    /// left side gives false and a non-null one defers to Equals, so comparing an item with null is
    /// false either way round.
    /// </summary>
    public static bool operator ==(SegmentItem left, SegmentItem right) =>
        (object)left == (object)right || ((object)left != null && left.Equals(right));

    /// <summary>
    /// Starts from the hash of EqualityContract and, for each field, multiplies the running value
    /// by the constant and adds that field's hash; field order therefore matters, and using the
    /// same comparers as Equals keeps equal items at equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        const int factor = -1521134295;
        int hash = EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
        hash = hash * factor + EqualityComparer<Guid>.Default.GetHashCode(_id);
        hash = hash * factor + EqualityComparer<long>.Default.GetHashCode(_sequence);
        hash = hash * factor + EqualityComparer<Guid>.Default.GetHashCode(_typeId);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_mark);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_description);
        hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_width);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_category);
        hash = hash * factor + EqualityComparer<SegmentColor>.Default.GetHashCode(_color);
        hash = hash * factor + EqualityComparer<bool>.Default.GetHashCode(_isHidden);
        hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_start);
        hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_end);
        hash = hash * factor + EqualityComparer<bool>.Default.GetHashCode(_isIncludedInSchedule);
        hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_scheduleGroup);
        hash = hash * factor + EqualityComparer<Point3D>.Default.GetHashCode(_position);
        return hash;
    }

    /// <summary>
    /// Any object that is not a SegmentItem, including null, becomes null here and so compares
    /// unequal.
    /// </summary>
    public override bool Equals(object obj) => Equals(obj as SegmentItem);

    /// <summary>
    /// Stops at the first differing field. Doubles go through
    /// EqualityComparer&lt;double&gt;.Default, so two NaN widths, starts or ends compare equal,
    /// unlike the == operator on doubles.
    /// </summary>
    public bool Equals(SegmentItem other)
    {
        if ((object)this == (object)other) return true;
        if ((object)other == null || EqualityContract != other.EqualityContract) return false;

        return EqualityComparer<Guid>.Default.Equals(_id, other._id)
            && EqualityComparer<long>.Default.Equals(_sequence, other._sequence)
            && EqualityComparer<Guid>.Default.Equals(_typeId, other._typeId)
            && EqualityComparer<string>.Default.Equals(_mark, other._mark)
            && EqualityComparer<string>.Default.Equals(_description, other._description)
            && EqualityComparer<double>.Default.Equals(_width, other._width)
            && EqualityComparer<string>.Default.Equals(_category, other._category)
            && EqualityComparer<SegmentColor>.Default.Equals(_color, other._color)
            && EqualityComparer<bool>.Default.Equals(_isHidden, other._isHidden)
            && EqualityComparer<double>.Default.Equals(_start, other._start)
            && EqualityComparer<double>.Default.Equals(_end, other._end)
            && EqualityComparer<bool>.Default.Equals(_isIncludedInSchedule, other._isIncludedInSchedule)
            && EqualityComparer<string>.Default.Equals(_scheduleGroup, other._scheduleGroup)
            && EqualityComparer<Point3D>.Default.Equals(_position, other._position);
    }

    /// <summary>
    /// Returns a separate item with the same field values, so the clone equals the original until
    /// either one is changed.
    /// </summary>
    public SegmentItem Clone() => new SegmentItem(this);

    /// <summary>
    /// Yields the fields in constructor order, so an item can be split into exactly the fourteen
    /// values needed to rebuild it.
    /// </summary>
    public void Deconstruct(
        out Guid id,
        out long sequence,
        out Guid typeId,
        out string mark,
        out string description,
        out double width,
        out string category,
        out SegmentColor color,
        out bool isHidden,
        out double start,
        out double end,
        out bool isIncludedInSchedule,
        out string scheduleGroup,
        out Point3D position)
    {
        id = GetId();
        sequence = GetSequence();
        typeId = GetTypeId();
        mark = GetMark();
        description = this.Description;
        width = GetWidth();
        category = GetCategory();
        color = GetColor();
        isHidden = GetIsHidden();
        start = GetStart();
        end = GetEnd();
        isIncludedInSchedule = GetIsIncludedInSchedule();
        scheduleGroup = GetScheduleGroup();
        position = GetPosition();
    }
}
