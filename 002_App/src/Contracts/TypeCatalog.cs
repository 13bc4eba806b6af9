using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Resources;

namespace Contracts
{
    /// <summary>
    /// Record-style value type: equality and hashing cover every field, and Clone copies field by
    /// field, so a clone shares the same list instances as its original.
    /// </summary>
    public sealed class TypeCatalog : IEquatable<TypeCatalog>
    {
        private IReadOnlyList<ScheduleGroupTotals> points;
        private IReadOnlyList<PlateRecord> joints;
        private int segmentCount;
        private double spacing;
        private int depth;
        private double offset;

        public TypeCatalog(
            IReadOnlyList<ScheduleGroupTotals> points,
            IReadOnlyList<PlateRecord> joints,
            int segmentCount,
            double spacing,
            int depth,
            double offset)
        {
            this.points = points;
            this.joints = joints;
            this.segmentCount = segmentCount;
            this.spacing = spacing;
            this.depth = depth;
            this.offset = offset;
        }

        private TypeCatalog(TypeCatalog original)
        {
            points = original.points;
            joints = original.joints;
            segmentCount = original.segmentCount;
            spacing = original.spacing;
            depth = original.depth;
            offset = original.offset;
        }

        /// <summary>
        /// The class is sealed, so for any non-null other this always matches; it still seeds the
        /// hash.
        /// </summary>
        private Type EqualityContract
        {
            get { return typeof(TypeCatalog); }
        }

        public IReadOnlyList<ScheduleGroupTotals> GetPoints() { return points; }

        /// <summary>
        /// Every setter changes a field that feeds GetHashCode, so don't mutate an instance while
        /// it is a key in a dictionary or hash set, or it can no longer be found there.
        /// </summary>
        public void SetPoints(IReadOnlyList<ScheduleGroupTotals> value) { points = value; }

        public IReadOnlyList<PlateRecord> GetJoints() { return joints; }

        public void SetJoints(IReadOnlyList<PlateRecord> value) { joints = value; }

        public int GetSegmentCount() { return segmentCount; }

        public void SetSegmentCount(int value) { segmentCount = value; }

        public double GetSpacing() { return spacing; }

        public void SetSpacing(double value) { spacing = value; }

        public int GetDepth() { return depth; }

        public void SetDepth(int value) { depth = value; }

        public double GetOffset() { return offset; }

        public void SetOffset(double value) { offset = value; }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(StringTable.StringAt606());
            builder.Append(StringTable.CachedText034());
            // PrintMembers always returns true, so a space always comes before the closing brace.
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException instead of overflowing the stack if
            // nested printing recurses too deep.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append(StringTable.StringAt607());
            // A null list appends nothing; otherwise the list's own ToString is used, which for a
            // plain List<T> is its type name, not its elements.
            builder.Append((object)GetPoints());
            builder.Append(StringTable.StringAt608());
            builder.Append((object)GetJoints());
            builder.Append(StringTable.StringAt609());
            builder.Append(GetSegmentCount().ToString());
            builder.Append(StringTable.StringAt610());
            // double.ToString() without a format uses the current culture, so the decimal
            // separator can differ between machines.
            builder.Append(GetSpacing().ToString());
            builder.Append(StringTable.StringAt611());
            builder.Append(GetDepth().ToString());
            builder.Append(StringTable.StringAt612());
            builder.Append(GetOffset().ToString());
            return true;
        }

        public static bool operator ==(TypeCatalog left, TypeCatalog right)
        {
            // Checking references first makes null == null true; a null left with a non-null right
            // gives false without calling Equals.
            return ReferenceEquals(left, right) || ((object)left != null && left.Equals(right));
        }

        public static bool operator !=(TypeCatalog left, TypeCatalog right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            const int factor = -1521134295;
            // unchecked makes the multiply-and-add wrap on overflow instead of throwing when
            // checked arithmetic is on.
            unchecked
            {
                int hash = EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
                // Lists hash and compare through their own GetHashCode and Equals; for a plain
                // List<T> these work per instance, so equal contents in separate lists compare
                // unequal.
                hash = hash * factor + EqualityComparer<IReadOnlyList<ScheduleGroupTotals>>.Default.GetHashCode(points);
                hash = hash * factor + EqualityComparer<IReadOnlyList<PlateRecord>>.Default.GetHashCode(joints);
                hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(segmentCount);
                hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(spacing);
                hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(depth);
                hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(offset);
                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TypeCatalog);
        }

        public bool Equals(TypeCatalog other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if ((object)other == null || EqualityContract != other.EqualityContract)
            {
                return false;
            }
            // Doubles compare through double.Equals, so NaN equals NaN here, unlike with ==.
            return EqualityComparer<IReadOnlyList<ScheduleGroupTotals>>.Default.Equals(points, other.points)
                && EqualityComparer<IReadOnlyList<PlateRecord>>.Default.Equals(joints, other.joints)
                && EqualityComparer<int>.Default.Equals(segmentCount, other.segmentCount)
                && EqualityComparer<double>.Default.Equals(spacing, other.spacing)
                && EqualityComparer<int>.Default.Equals(depth, other.depth)
                && EqualityComparer<double>.Default.Equals(offset, other.offset);
        }

        public TypeCatalog Clone()
        {
            return new TypeCatalog(this);
        }

        /// <summary>
        /// Out parameters follow the constructor's order, so passing the parts back in rebuilds an
        /// equal instance.
        /// </summary>
        public void Deconstruct(
            out IReadOnlyList<ScheduleGroupTotals> points,
            out IReadOnlyList<PlateRecord> joints,
            out int segmentCount,
            out double spacing,
            out int depth,
            out double offset)
        {
            points = GetPoints();
            joints = GetJoints();
            segmentCount = GetSegmentCount();
            spacing = GetSpacing();
            depth = GetDepth();
            offset = GetOffset();
        }
    }
}
