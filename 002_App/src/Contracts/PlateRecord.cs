/*
 * Holds eight values for one entry (type id, name, label, length, ral code, SegmentColor, count
 * and total length) as a mutable object with get/set method pairs instead of properties. Equality,
 * hashing and ToString all read every field in declaration order, so two instances are equal
 * exactly when all eight fields match under their default comparers. Clone and Deconstruct copy or
 * expose the same fields in constructor order. Setters change fields that feed the hash, so an
 * instance must not be modified while it is a key in a hash-based collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lormetra.Segments.Domain.ValueObjects;

namespace Contracts
{
    public sealed class PlateRecord : IEquatable<PlateRecord>
    {
        private Guid _typeId;
        private string _name;
        private string _label;
        private double _length;
        private string _ralCode;
        private SegmentColor _color;
        private int _count;
        private double _totalLength;

        /// <summary>
        /// Each argument is stored as given with no checks, so null strings, a negative count or a
        /// NaN length are accepted and later compared and hashed like any other value; nothing here
        /// derives totalLength from the other arguments.
        /// </summary>
        public PlateRecord(Guid typeId, string name, string label, double length, string ralCode, SegmentColor color, int count, double totalLength)
        {
            _typeId = typeId;
            _name = name;
            _label = label;
            _length = length;
            _ralCode = ralCode;
            _color = color;
            _count = count;
            _totalLength = totalLength;
        }

        /// <summary>
        /// Clone is the only caller, and the copy is shallow and field by field, so later setter
        /// calls on the clone leave the source unchanged.
        /// </summary>
        private PlateRecord(PlateRecord source)
        {
            _typeId = source._typeId;
            _name = source._name;
            _label = source._label;
            _length = source._length;
            _ralCode = source._ralCode;
            _color = source._color;
            _count = source._count;
            _totalLength = source._totalLength;
        }

        public Guid GetTypeId() => _typeId;
        public void SetTypeId(Guid value) => _typeId = value;

        public string GetName() => _name;
        public void SetName(string value) => _name = value;

        public string GetLabel() => _label;
        public void SetLabel(string value) => _label = value;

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

        public PlateRecord Clone() => new PlateRecord(this);

        /// <summary>
        /// Allows positional deconstruction such as var (typeId, name, label, length, ralCode,
        /// color, count, totalLength) = record; the out parameters follow the constructor's order,
        /// so a deconstructed tuple can be passed straight back to it.
        /// </summary>
        public void Deconstruct(out Guid typeId, out string name, out string label, out double length, out string ralCode, out SegmentColor color, out int count, out double totalLength)
        {
            typeId = GetTypeId();
            name = GetName();
            label = GetLabel();
            length = GetLength();
            ralCode = GetRalCode();
            color = GetColor();
            count = GetCount();
            totalLength = GetTotalLength();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            // Output is built as two StringTable entries, then the member list, then a space and a
            // closing brace.
            builder.Append(Resources.StringTable.StringAt604());
            builder.Append(Resources.StringTable.CachedText034());
            // AppendMembers always returns true, so the space before '}' is always written.
            if (AppendMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool AppendMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException when little stack remains, so deeply
            // nested formatting fails with that exception instead of overflowing the stack.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            // Each value follows its own StringTable separator; a null string appends nothing, and
            // the doubles use the current culture, so a length of 2.5 prints as 2,5 under a
            // culture with a comma decimal separator.
            builder.Append(Resources.StringTable.StringAt597()).Append(GetTypeId().ToString())
                   .Append(Resources.StringTable.StringAt569()).Append(GetName())
                   .Append(Resources.StringTable.StringAt476()).Append(GetLabel())
                   .Append(Resources.StringTable.StringAt435()).Append(GetLength().ToString())
                   .Append(Resources.StringTable.StringAt436()).Append(GetRalCode())
                   .Append(Resources.StringTable.StringAt598()).Append(GetColor().ToString())
                   .Append(Resources.StringTable.StringAt605()).Append(GetCount().ToString())
                   .Append(Resources.StringTable.StringAt600()).Append(GetTotalLength().ToString());
            return true;
        }

        public static bool operator ==(PlateRecord left, PlateRecord right)
        {
            // Two nulls or the same instance give true; a null left with a non-null right gives
            // false; otherwise the typed Equals decides.
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(PlateRecord left, PlateRecord right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // The as cast turns null or an object of any other type into null, which the typed
            // overload reports as not equal.
            return Equals(obj as PlateRecord);
        }

        public bool Equals(PlateRecord other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // Strings compare ordinally and case-sensitively, and double.Equals treats NaN as
            // equal to NaN, unlike the == operator on doubles, so records with NaN lengths still
            // equal each other.
            return EqualityComparer<Guid>.Default.Equals(_typeId, other._typeId)
                && EqualityComparer<string>.Default.Equals(_name, other._name)
                && EqualityComparer<string>.Default.Equals(_label, other._label)
                && EqualityComparer<double>.Default.Equals(_length, other._length)
                && EqualityComparer<string>.Default.Equals(_ralCode, other._ralCode)
                && EqualityComparer<SegmentColor>.Default.Equals(_color, other._color)
                && EqualityComparer<int>.Default.Equals(_count, other._count)
                && EqualityComparer<double>.Default.Equals(_totalLength, other._totalLength);
        }

        public override int GetHashCode()
        {
            const int factor = -1521134295;
            // Seeding with the type's hash makes the result likely to differ from other types that
            // hash the same field values.
            int hash = EqualityComparer<Type>.Default.GetHashCode(typeof(PlateRecord));
            // Each step multiplies the running hash by factor and adds the next field's hash, in
            // the same order Equals checks them; the products wrap around under C#'s default
            // unchecked int arithmetic, and a null string adds 0.
            hash = hash * factor + EqualityComparer<Guid>.Default.GetHashCode(_typeId);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_name);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_label);
            hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_length);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_ralCode);
            hash = hash * factor + EqualityComparer<SegmentColor>.Default.GetHashCode(_color);
            hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(_count);
            hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_totalLength);
            return hash;
        }
    }
}
