/*
 * Holds seven values for one row (an id, name, length, ral code, SegmentColor, count and total
 * length) as a mutable object with get/set method pairs; it is the element type of the rows list
 * in ScheduleGroupTotals. Equality, hashing and ToString read every field in declaration order, so
 * two rows are equal exactly when all seven fields match under their default comparers. It carries
 * the same fields as PlateRecord except the label, with the identifier named id instead of typeId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lormetra.Segments.Domain.ValueObjects;

namespace Contracts
{
    public sealed class TypeRowTotals : IEquatable<TypeRowTotals>
    {
        private Guid _id;
        private string _name;
        private double _length;
        private string _ralCode;
        private SegmentColor _color;
        private int _count;
        private double _totalLength;

        /// <summary>
        /// Values are stored unchecked; a null name or ral code, a negative count or a NaN length
        /// is kept as given, and totalLength is not computed from count or length here.
        /// </summary>
        public TypeRowTotals(Guid id, string name, double length, string ralCode, SegmentColor color, int count, double totalLength)
        {
            _id = id;
            _name = name;
            _length = length;
            _ralCode = ralCode;
            _color = color;
            _count = count;
            _totalLength = totalLength;
        }

        /// <summary>
        /// Clone is the only caller; the copy is shallow and field by field, so setter calls on the
        /// clone leave the source unchanged.
        /// </summary>
        private TypeRowTotals(TypeRowTotals source)
        {
            _id = source._id;
            _name = source._name;
            _length = source._length;
            _ralCode = source._ralCode;
            _color = source._color;
            _count = source._count;
            _totalLength = source._totalLength;
        }

        public Guid GetId() => _id;
        public void SetId(Guid value) => _id = value;

        public string GetName() => _name;
        public void SetName(string value) => _name = value;

        public double GetLength() => _length;
        public void SetLength(double value) => _length = value;

        public string GetRalCode() => _ralCode;
        public void SetRalCode(string value) => _ralCode = value;

        public SegmentColor GetColor() => _color;
        public void SetColor(SegmentColor value) => _color = value;

        public int GetCount() => _count;
        public void SetCount(int value) => _count = value;

        public double GetTotalLength() => _totalLength;
        public void SetTotalLength(double value) => _totalLength = value;

        public TypeRowTotals Clone() => new TypeRowTotals(this);

        /// <summary>
        /// Out parameters follow constructor order, so var (id, name, length, ralCode, color,
        /// count, totalLength) = row; lines up with the arguments of new TypeRowTotals(...).
        /// </summary>
        public void Deconstruct(out Guid id, out string name, out double length, out string ralCode, out SegmentColor color, out int count, out double totalLength)
        {
            id = GetId();
            name = GetName();
            length = GetLength();
            ralCode = GetRalCode();
            color = GetColor();
            count = GetCount();
            totalLength = GetTotalLength();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Resources.StringTable.StringAt596());
            builder.Append(Resources.StringTable.CachedText034());
            // AppendMembers always returns true, so the text always ends with a space and '}'.
            if (AppendMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool AppendMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException when the stack is nearly exhausted
            // instead of letting nested formatting overflow it.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            // The separators match PlateRecord's entries except StringAt599 before the count,
            // where PlateRecord uses StringAt605; numbers use the current culture, so a total
            // length of 12.75 prints as 12,75 under a comma-decimal culture, and a null string
            // appends nothing.
            builder.Append(Resources.StringTable.StringAt597()).Append(GetId().ToString())
                   .Append(Resources.StringTable.StringAt569()).Append(GetName())
                   .Append(Resources.StringTable.StringAt435()).Append(GetLength().ToString())
                   .Append(Resources.StringTable.StringAt436()).Append(GetRalCode())
                   .Append(Resources.StringTable.StringAt598()).Append(GetColor().ToString())
                   .Append(Resources.StringTable.StringAt599()).Append(GetCount().ToString())
                   .Append(Resources.StringTable.StringAt600()).Append(GetTotalLength().ToString());
            return true;
        }

        public static bool operator ==(TypeRowTotals left, TypeRowTotals right)
        {
            // Reference equality covers two nulls or one instance; a null left with a non-null
            // right returns false without calling Equals.
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(TypeRowTotals left, TypeRowTotals right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // The as cast maps null or any non-TypeRowTotals object to null, which the typed
            // overload treats as unequal.
            return Equals(obj as TypeRowTotals);
        }

        public bool Equals(TypeRowTotals other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // All seven fields must match; strings compare ordinally, and double.Equals counts NaN
            // equal to NaN and 0.0 equal to -0.0, so such rows equal each other and hash
            // consistently.
            return EqualityComparer<Guid>.Default.Equals(_id, other._id)
                && EqualityComparer<string>.Default.Equals(_name, other._name)
                && EqualityComparer<double>.Default.Equals(_length, other._length)
                && EqualityComparer<string>.Default.Equals(_ralCode, other._ralCode)
                && EqualityComparer<SegmentColor>.Default.Equals(_color, other._color)
                && EqualityComparer<int>.Default.Equals(_count, other._count)
                && EqualityComparer<double>.Default.Equals(_totalLength, other._totalLength);
        }

        /// <summary>
        /// The hash depends on every field, so a row changed through a setter while it is a key in
        /// a HashSet or Dictionary can no longer be found there.
        /// </summary>
        public override int GetHashCode()
        {
            const int factor = -1521134295;
            // The type's hash seeds the result; each field in Equals order is then folded in by
            // multiplying by factor and adding its hash, with int overflow wrapping under default
            // unchecked arithmetic and null strings adding 0.
            int hash = EqualityComparer<Type>.Default.GetHashCode(typeof(TypeRowTotals));
            hash = hash * factor + EqualityComparer<Guid>.Default.GetHashCode(_id);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_name);
            hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_length);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_ralCode);
            hash = hash * factor + EqualityComparer<SegmentColor>.Default.GetHashCode(_color);
            hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(_count);
            hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_totalLength);
            return hash;
        }
    }
}
