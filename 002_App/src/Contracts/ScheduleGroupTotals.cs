/*
 * Combines a name, a count, a total length and a read-only list of TypeRowTotals rows into one
 * mutable value with get/set method pairs. Equality, hashing and ToString cover all four fields,
 * but the rows list takes part only as a single object, through its own Equals, GetHashCode and
 * ToString, with no element-by-element work in this class. Clone shares the same list object with
 * the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Contracts
{
    public sealed class ScheduleGroupTotals : IEquatable<ScheduleGroupTotals>
    {
        private string _name;
        private int _count;
        private double _totalLength;
        private IReadOnlyList<TypeRowTotals> _rows;

        /// <summary>
        /// The caller's list reference is kept as given, without copying, and null is accepted; the
        /// count and total length are stored unchecked.
        /// </summary>
        public ScheduleGroupTotals(string name, int count, double totalLength, IReadOnlyList<TypeRowTotals> rows)
        {
            _name = name;
            _count = count;
            _totalLength = totalLength;
            _rows = rows;
        }

        private ScheduleGroupTotals(ScheduleGroupTotals source)
        {
            _name = source._name;
            _count = source._count;
            _totalLength = source._totalLength;
            // Only the list reference is copied, so the clone and the original point at one rows
            // object; SetRows on either replaces the list for that instance alone.
            _rows = source._rows;
        }

        public string GetName() => _name;
        public void SetName(string value) => _name = value;

        public int GetCount() => _count;
        public void SetCount(int value) => _count = value;

        public double GetTotalLength() => _totalLength;
        public void SetTotalLength(double value) => _totalLength = value;

        public IReadOnlyList<TypeRowTotals> GetRows() => _rows;
        public void SetRows(IReadOnlyList<TypeRowTotals> value) => _rows = value;

        public ScheduleGroupTotals Clone() => new ScheduleGroupTotals(this);

        /// <summary>
        /// Supports var (name, count, totalLength, rows) = group; the rows value returned is the
        /// same list reference the instance holds.
        /// </summary>
        public void Deconstruct(out string name, out int count, out double totalLength, out IReadOnlyList<TypeRowTotals> rows)
        {
            name = GetName();
            count = GetCount();
            totalLength = GetTotalLength();
            rows = GetRows();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Resources.StringTable.StringAt601());
            builder.Append(Resources.StringTable.CachedText034());
            // AppendMembers always returns true, so a space always precedes the closing brace.
            if (AppendMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool AppendMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException when the stack is nearly exhausted, which
            // matters here because formatting the rows can call further ToString methods.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            // The rows go through Append(object), which writes the list object's own ToString
            // result, or nothing when the list is null; the count and total length use
            // current-culture formatting.
            builder.Append(Resources.StringTable.StringAt587()).Append(GetName())
                   .Append(Resources.StringTable.StringAt602()).Append(GetCount().ToString())
                   .Append(Resources.StringTable.StringAt600()).Append(GetTotalLength().ToString())
                   .Append(Resources.StringTable.StringAt603()).Append((object)GetRows());
            return true;
        }

        public static bool operator ==(ScheduleGroupTotals left, ScheduleGroupTotals right)
        {
            // Two nulls or one instance give true; a null left with a non-null right gives false
            // without calling Equals.
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(ScheduleGroupTotals left, ScheduleGroupTotals right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScheduleGroupTotals);
        }

        public bool Equals(ScheduleGroupTotals other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // The rows comparison uses the list object's Equals, so two groups with separate lists
            // of equal rows compare equal only if that list type defines value equality.
            return EqualityComparer<string>.Default.Equals(_name, other._name)
                && EqualityComparer<int>.Default.Equals(_count, other._count)
                && EqualityComparer<double>.Default.Equals(_totalLength, other._totalLength)
                && EqualityComparer<IReadOnlyList<TypeRowTotals>>.Default.Equals(_rows, other._rows);
        }

        public override int GetHashCode()
        {
            const int factor = -1521134295;
            int hash = EqualityComparer<Type>.Default.GetHashCode(typeof(ScheduleGroupTotals));
            hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(_name);
            hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(_count);
            hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(_totalLength);
            // The list's own GetHashCode is folded in after the multiply, and a null list adds 0,
            // matching how Equals treats the rows.
            hash = hash * factor + EqualityComparer<IReadOnlyList<TypeRowTotals>>.Default.GetHashCode(_rows);
            return hash;
        }
    }
}
