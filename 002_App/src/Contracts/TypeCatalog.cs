/*
 * Bundles a list of schedule group totals and a list of plate records with aggregate counts and
 * lengths, in mutable fields with value semantics. The counts and totals are stored as passed and
 * never recomputed from the lists, so they stay consistent with the lists only if the caller keeps
 * them so. Equality, hashing, ToString and Deconstruct all cover the same six fields in one order,
 * and Clone copies them through a private constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Resources;

namespace Contracts
{
    public sealed class TypeCatalog : IEquatable<TypeCatalog>
    {
        /// <summary>
        /// Equals and GetHashCode use the list objects' own Equals and GetHashCode, which for
        /// List&lt;T&gt; and arrays is identity, so two catalogs holding equal contents in distinct
        /// lists compare unequal.
        /// </summary>
        private IReadOnlyList<ScheduleGroupTotals> groups;
        private IReadOnlyList<PlateRecord> plates;
        private int groupSegmentCount;
        private double groupTotalLength;
        private int plateCount;
        private double plateTotalLength;

        /// <summary>
        /// Every argument is stored unchecked: null lists, negative counts and totals that do not
        /// match the lists are all kept as given.
        /// </summary>
        public TypeCatalog(
            IReadOnlyList<ScheduleGroupTotals> groups,
            IReadOnlyList<PlateRecord> plates,
            int groupSegmentCount,
            double groupTotalLength,
            int plateCount,
            double plateTotalLength)
        {
            this.groups = groups;
            this.plates = plates;
            this.groupSegmentCount = groupSegmentCount;
            this.groupTotalLength = groupTotalLength;
            this.plateCount = plateCount;
            this.plateTotalLength = plateTotalLength;
        }

        /// <summary>
        /// Shallow copy: the clone shares the same list instances, so changes made through a
        /// mutable list show in both, while replacing a list with SetGroups or SetPlates affects
        /// only one catalog.
        /// </summary>
        private TypeCatalog(TypeCatalog original)
        {
            groups = original.groups;
            plates = original.plates;
            groupSegmentCount = original.groupSegmentCount;
            groupTotalLength = original.groupTotalLength;
            plateCount = original.plateCount;
            plateTotalLength = original.plateTotalLength;
        }

        /// <summary>
        /// The class is sealed, so this is always typeof(TypeCatalog); it still seeds the hash and
        /// is checked in Equals.
        /// </summary>
        private Type EqualityContract
        {
            get { return typeof(TypeCatalog); }
        }

        public IReadOnlyList<ScheduleGroupTotals> GetGroups() { return groups; }

        public void SetGroups(IReadOnlyList<ScheduleGroupTotals> value) { groups = value; }

        public IReadOnlyList<PlateRecord> GetPlates() { return plates; }

        public void SetPlates(IReadOnlyList<PlateRecord> value) { plates = value; }

        public int GetGroupSegmentCount() { return groupSegmentCount; }

        public void SetGroupSegmentCount(int value) { groupSegmentCount = value; }

        public double GetGroupTotalLength() { return groupTotalLength; }

        public void SetGroupTotalLength(double value) { groupTotalLength = value; }

        public int GetPlateCount() { return plateCount; }

        public void SetPlateCount(int value) { plateCount = value; }

        public double GetPlateTotalLength() { return plateTotalLength; }

        public void SetPlateTotalLength(double value) { plateTotalLength = value; }

        /// <summary>
        /// Writes the type label, an opening text, the members, a space and '}'; the space is
        /// always added because PrintMembers always returns true.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(StringTable.StringAt606());
            builder.Append(StringTable.CachedText034());
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Lists are appended as objects, so their own ToString is used (for List&lt;T&gt; that is
        /// the type name, not the items), and a null list adds nothing after its label; the numbers
        /// follow the current culture.
        /// </summary>
        private bool PrintMembers(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append(StringTable.StringAt607());
            builder.Append((object)GetGroups());
            builder.Append(StringTable.StringAt608());
            builder.Append((object)GetPlates());
            builder.Append(StringTable.StringAt609());
            builder.Append(GetGroupSegmentCount().ToString());
            builder.Append(StringTable.StringAt610());
            builder.Append(GetGroupTotalLength().ToString());
            builder.Append(StringTable.StringAt611());
            builder.Append(GetPlateCount().ToString());
            builder.Append(StringTable.StringAt612());
            builder.Append(GetPlateTotalLength().ToString());
            return true;
        }

        public static bool operator ==(TypeCatalog left, TypeCatalog right)
        {
            return ReferenceEquals(left, right) || ((object)left != null && left.Equals(right));
        }

        public static bool operator !=(TypeCatalog left, TypeCatalog right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Uses the same multiply-and-add fold as the row type. Because the list hashes come from
        /// the list instances, the hash changes when a list is replaced but not when a mutable
        /// list's contents change.
        /// </summary>
        public override int GetHashCode()
        {
            const int factor = -1521134295;
            unchecked
            {
                int hash = EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
                hash = hash * factor + EqualityComparer<IReadOnlyList<ScheduleGroupTotals>>.Default.GetHashCode(groups);
                hash = hash * factor + EqualityComparer<IReadOnlyList<PlateRecord>>.Default.GetHashCode(plates);
                hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(groupSegmentCount);
                hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(groupTotalLength);
                hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(plateCount);
                hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(plateTotalLength);
                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TypeCatalog);
        }

        /// <summary>
        /// Stops at the first mismatch; totals are compared with double.Equals, so NaN matches NaN.
        /// </summary>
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
            return EqualityComparer<IReadOnlyList<ScheduleGroupTotals>>.Default.Equals(groups, other.groups)
                && EqualityComparer<IReadOnlyList<PlateRecord>>.Default.Equals(plates, other.plates)
                && EqualityComparer<int>.Default.Equals(groupSegmentCount, other.groupSegmentCount)
                && EqualityComparer<double>.Default.Equals(groupTotalLength, other.groupTotalLength)
                && EqualityComparer<int>.Default.Equals(plateCount, other.plateCount)
                && EqualityComparer<double>.Default.Equals(plateTotalLength, other.plateTotalLength);
        }

        public TypeCatalog Clone()
        {
            return new TypeCatalog(this);
        }

        /// <summary>
        /// Returns values in constructor order, so passing them back to the constructor gives an
        /// equal catalog sharing the same list instances.
        /// </summary>
        public void Deconstruct(
            out IReadOnlyList<ScheduleGroupTotals> groups,
            out IReadOnlyList<PlateRecord> plates,
            out int groupSegmentCount,
            out double groupTotalLength,
            out int plateCount,
            out double plateTotalLength)
        {
            groups = GetGroups();
            plates = GetPlates();
            groupSegmentCount = GetGroupSegmentCount();
            groupTotalLength = GetGroupTotalLength();
            plateCount = GetPlateCount();
            plateTotalLength = GetPlateTotalLength();
        }
    }
}
