using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lormetra.Segments.Domain.ValueObjects;

namespace Contracts
{
    /// <summary>
    /// Mutable record compared by value over all seven fields. A setter changes Equals and
    /// GetHashCode, so an instance must not be modified while it is a key in a dictionary or a
    /// member of a set.
    /// </summary>
    public sealed class TypeRowTotals : IEquatable<TypeRowTotals>
    {
        private Guid _id;
        private string _title;
        private double _width;
        private string _code;
        private SegmentColor _color;
        private int _index;
        private double _length;

        public TypeRowTotals(Guid id, string title, double width, string code, SegmentColor color, int index, double length)
        {
            _id = id;
            _title = title;
            _width = width;
            _code = code;
            _color = color;
            _index = index;
            _length = length;
        }

        /// <summary>
        /// Field-by-field copy used by Clone. Reference-type fields end up shared with the source,
        /// not duplicated.
        /// </summary>
        private TypeRowTotals(TypeRowTotals source)
        {
            _id = source._id;
            _title = source._title;
            _width = source._width;
            _code = source._code;
            _color = source._color;
            _index = source._index;
            _length = source._length;
        }

        public Guid GetId() => _id;
        public void SetId(Guid value) => _id = value;

        public string GetTitle() => _title;
        public void SetTitle(string value) => _title = value;

        public double GetWidth() => _width;
        public void SetWidth(double value) => _width = value;

        public string GetCode() => _code;
        public void SetCode(string value) => _code = value;

        public SegmentColor GetColor() => _color;
        public void SetColor(SegmentColor value) => _color = value;

        public int GetIndex() => _index;
        public void SetIndex(int value) => _index = value;

        public double GetLength() => _length;
        public void SetLength(double value) => _length = value;

        public TypeRowTotals Clone() => new TypeRowTotals(this);

        public void Deconstruct(out Guid id, out string title, out double width, out string code, out SegmentColor color, out int index, out double length)
        {
            id = GetId();
            title = GetTitle();
            width = GetWidth();
            code = GetCode();
            color = GetColor();
            index = GetIndex();
            length = GetLength();
        }

        /// <summary>
        /// The text is a prefix, the members, a space, then a closing brace. AppendMembers always
        /// returns true, so the space is always written.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Resources.StringTable.StringAt596());
            builder.Append(Resources.StringTable.CachedText034());
            if (AppendMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool AppendMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException before a stack overflow if member
            // ToString calls recurse deeply.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            // Width, index and length are formatted with the current culture, so the decimal
            // separator depends on machine settings. A null title or code appends nothing.
            builder.Append(Resources.StringTable.StringAt597()).Append(GetId().ToString())
                   .Append(Resources.StringTable.StringAt569()).Append(GetTitle())
                   .Append(Resources.StringTable.StringAt435()).Append(GetWidth().ToString())
                   .Append(Resources.StringTable.StringAt436()).Append(GetCode())
                   .Append(Resources.StringTable.StringAt598()).Append(GetColor().ToString())
                   .Append(Resources.StringTable.StringAt599()).Append(GetIndex().ToString())
                   .Append(Resources.StringTable.StringAt600()).Append(GetLength().ToString());
            return true;
        }

        public static bool operator ==(TypeRowTotals left, TypeRowTotals right)
        {
            // Two nulls are equal. A null left operand with a non-null right one gives false
            // without calling Equals.
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(TypeRowTotals left, TypeRowTotals right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // An argument of any other type becomes null here and so yields false.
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
            // Stops at the first differing field. Doubles compare with double.Equals, so NaN
            // equals NaN.
            return EqualityComparer<Guid>.Default.Equals(_id, other._id)
                && EqualityComparer<string>.Default.Equals(_title, other._title)
                && EqualityComparer<double>.Default.Equals(_width, other._width)
                && EqualityComparer<string>.Default.Equals(_code, other._code)
                && EqualityComparer<SegmentColor>.Default.Equals(_color, other._color)
                && EqualityComparer<int>.Default.Equals(_index, other._index)
                && EqualityComparer<double>.Default.Equals(_length, other._length);
        }

        public override int GetHashCode()
        {
            const int factor = -1521134295;
            // Seeding with the type's hash keeps records of other types with the same field values
            // apart. The multiply-add steps rely on int overflow wrapping and must stay in an
            // unchecked context.
            int hash = EqualityComparer<Type>.Default.GetHashCode(typeof(TypeRowTotals));
            hash = hash * factor + EqualityComparer<Guid>.Default.GetHashCode(_id);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_title);
            hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_width);
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_code);
            hash = hash * factor + EqualityComparer<SegmentColor>.Default.GetHashCode(_color);
            hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(_index);
            hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_length);
            return hash;
        }
    }
}
