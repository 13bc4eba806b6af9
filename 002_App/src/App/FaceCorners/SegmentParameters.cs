/*
 * Defines the shared-parameter catalogue for segment schedule columns. Each of eleven parameters
 * gets a display-name constant and a fixed GUID. Two GUID lists and an array of ParameterSpec
 * records then pair each name and GUID with an optional data type override and a Revit parameter
 * group. GetParameterName maps a GUID back to its name, and ParameterSpec.GetEffectiveDataType
 * derives a data type from the GUID when no override is given. The static lists and the spec array
 * read the GUID fields during static initialization, so those fields must stay declared above
 * them.
 */
using System;

using System.Collections.Generic;
using App.Updates;
using Autodesk.Revit.DB;

namespace App.FaceCorners
{
    /// <summary>Shared parameter definitions for segment schedule columns.</summary>
    internal static class SegmentParameters
    {
        /// <summary>Whether this element should be included in the Segments schedule.</summary>
        public const string IncludeInScheduleName = "Include in schedule";

        /// <summary>Section label shown in the schedule column.</summary>
        public const string ScheduleGroupName = "Schedule group";

        /// <summary>Segment type mark (text).</summary>
        public const string MarkName = "Segment Type";

        /// <summary>Optional secondary label (text).</summary>
        public const string DescriptionName = "Description";

        /// <summary>Segment length.</summary>
        public const string LengthName = "Length";

        /// <summary>Segment width.</summary>
        public const string WidthName = "Width";

        /// <summary>Segment thickness.</summary>
        public const string ThicknessName = "Thickness";

        /// <summary>Unfolded width display text.</summary>
        public const string UnfoldedWidthName = "Unfolded width";

        /// <summary>Optional schedule thumbnail (image reference).</summary>
        public const string ImageName = "Segment Image";

        /// <summary>Area: Length × unfolded width, instance value.</summary>
        public const string AreaName = "Area";

        /// <summary>RAL colour code; schedule column.</summary>
        public const string RalColorName = "RAL color";

        public const string GroupName = "Lormetra.Segments";

        /// <summary>Every writable segment parameter GUID, including the hidden Include in schedule flag.</summary>
        public static IReadOnlyList<Guid> AllParameterGuids() => allParameterGuids;

        /// <summary>Columns that appear in the Revit Segments schedule view.</summary>
        public static IReadOnlyList<Guid> ScheduleParameterGuids() => scheduleParameterGuids;

        /// <summary>
        /// Returns the Specs array itself. ParameterSpec is a struct, so reading an element yields
        /// a copy, and calling that copy's setters does not change the stored spec.
        /// </summary>
        internal static IReadOnlyList<ParameterSpec> GetParameterSpecs() => Specs;

        /// <summary>
        /// Compares the GUID against each known GUID in turn; for example MarkParameterGuid yields
        /// "Segment Type". Any other GUID, including Guid.Empty, throws
        /// ArgumentOutOfRangeException, so a new parameter needs a branch here as well as entries
        /// in the lists and the spec array.
        /// </summary>
        public static string GetParameterName(Guid guid)
        {
            if (guid == IncludeInScheduleParameterGuid)
                return IncludeInScheduleName;
            if (guid == MarkParameterGuid)
                return MarkName;
            if (guid == DescriptionParameterGuid)
                return DescriptionName;
            if (guid == LengthParameterGuid)
                return LengthName;
            if (guid == WidthParameterGuid)
                return WidthName;
            if (guid == ThicknessParameterGuid)
                return ThicknessName;
            if (guid == UnfoldedWidthParameterGuid)
                return UnfoldedWidthName;
            if (guid == ImageParameterGuid)
                return ImageName;
            if (guid == ScheduleGroupParameterGuid)
                return ScheduleGroupName;
            if (guid == AreaParameterGuid)
                return AreaName;
            if (guid == RalColorParameterGuid)
                return RalColorName;
            throw new ArgumentOutOfRangeException(nameof(guid));
        }

        /// <summary>
        /// Matches on the GUID's text form rather than on list membership, so any GUID starting
        /// with the leading group shared by every GUID below counts, even one not in
        /// allParameterGuids. The comparison ignores case, which matters because Guid.ToString
        /// produces lowercase hex.
        /// </summary>
        internal static bool IsPluginParameter(Guid guid)
        {
            return guid.ToString().StartsWith("99a70000-", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The lookups in this class and in SegmentWriter match only these exact values, so a
        /// parameter stored under any other GUID is not found by them.
        /// </summary>
        public static readonly Guid IncludeInScheduleParameterGuid = new Guid("99a70000-0012-4c59-a1b2-330000003000");
        public static readonly Guid MarkParameterGuid = new Guid("99a70000-0000-4c59-a1b2-330000003003");
        public static readonly Guid DescriptionParameterGuid = new Guid("99a70000-0001-4c59-a1b2-330000003003");
        public static readonly Guid LengthParameterGuid = new Guid("99a70000-0002-4c59-a1b2-330000003003");
        public static readonly Guid WidthParameterGuid = new Guid("99a70000-0003-4c59-a1b2-330000003003");
        public static readonly Guid ThicknessParameterGuid = new Guid("99a70000-0004-4c59-a1b2-330000003003");
        public static readonly Guid UnfoldedWidthParameterGuid = new Guid("99a70000-0005-4c59-a1b2-330000003003");
        public static readonly Guid ImageParameterGuid = new Guid("99a70000-0006-4c59-a1b2-330000003003");
        public static readonly Guid ScheduleGroupParameterGuid = new Guid("99a70000-0008-4c59-a1b2-330000003003");
        public static readonly Guid AreaParameterGuid = new Guid("99a70000-0009-4c59-a1b2-330000003003");
        public static readonly Guid RalColorParameterGuid = new Guid("99a70000-000A-4c59-a1b2-330000003003");

        /// <summary>
        /// Static readonly fields initialize in declaration order. This list, the one below and
        /// Specs capture real GUIDs only because the GUID fields come first; moved above them, they
        /// would hold Guid.Empty. This list holds all eleven GUIDs, including the include flag.
        /// </summary>
        private static readonly IReadOnlyList<Guid> allParameterGuids = (new[]
        {
            IncludeInScheduleParameterGuid,
            MarkParameterGuid,
            DescriptionParameterGuid,
            LengthParameterGuid,
            WidthParameterGuid,
            ThicknessParameterGuid,
            UnfoldedWidthParameterGuid,
            ImageParameterGuid,
            ScheduleGroupParameterGuid,
            AreaParameterGuid,
            RalColorParameterGuid
        });

        /// <summary>
        /// Nine columns: the same GUIDs minus the include flag and Area. Those two are still
        /// written to elements but are not listed as schedule columns here.
        /// </summary>
        private static readonly IReadOnlyList<Guid> scheduleParameterGuids = (new[]
        {
            MarkParameterGuid,
            DescriptionParameterGuid,
            LengthParameterGuid,
            WidthParameterGuid,
            ThicknessParameterGuid,
            UnfoldedWidthParameterGuid,
            ImageParameterGuid,
            ScheduleGroupParameterGuid,
            RalColorParameterGuid
        });

        /// <summary>
        /// One spec per parameter, in the same order as allParameterGuids. Only Image and Area
        /// carry a data type override; the rest get theirs from GetDataType. Length, width,
        /// thickness and area sit in the Geometry group, the others in Identity Data.
        /// </summary>
        private static readonly ParameterSpec[] Specs =
        {
            new ParameterSpec(IncludeInScheduleName, IncludeInScheduleParameterGuid, null, GroupTypeId.IdentityData),
            new ParameterSpec(MarkName, MarkParameterGuid, null, GroupTypeId.IdentityData),
            new ParameterSpec(DescriptionName, DescriptionParameterGuid, null, GroupTypeId.IdentityData),
            new ParameterSpec(LengthName, LengthParameterGuid, null, GroupTypeId.Geometry),
            new ParameterSpec(WidthName, WidthParameterGuid, null, GroupTypeId.Geometry),
            new ParameterSpec(ThicknessName, ThicknessParameterGuid, null, GroupTypeId.Geometry),
            new ParameterSpec(UnfoldedWidthName, UnfoldedWidthParameterGuid, null, GroupTypeId.IdentityData),
            new ParameterSpec(ImageName, ImageParameterGuid, SpecTypeId.Reference.Image, GroupTypeId.IdentityData),
            new ParameterSpec(ScheduleGroupName, ScheduleGroupParameterGuid, null, GroupTypeId.IdentityData),
            new ParameterSpec(AreaName, AreaParameterGuid, SpecTypeId.Area, GroupTypeId.Geometry),
            new ParameterSpec(RalColorName, RalColorParameterGuid, null, GroupTypeId.IdentityData)
        };

        /// <summary>
        /// Mutable value record of name, GUID, optional data type override and parameter group,
        /// with value equality over those four stored fields.
        /// </summary>
        internal struct ParameterSpec : IEquatable<ParameterSpec>
        {
            private string name;
            private Guid guid;
            private ForgeTypeId dataTypeOverride;
            private ForgeTypeId groupTypeId;

            public ParameterSpec(
                string name,
                Guid guid,
                Autodesk.Revit.DB.ForgeTypeId dataTypeOverride,
                Autodesk.Revit.DB.ForgeTypeId groupTypeId)
            {
                this.name = name;
                this.guid = guid;
                this.dataTypeOverride = dataTypeOverride;
                this.groupTypeId = groupTypeId;
            }

            public string GetName()
            {
                return name;
            }
            public void SetName(string value)
            {
                name = value;
            }
            public Guid GetGuid()
            {
                return guid;
            }
            public void SetGuid(Guid value)
            {
                guid = value;
            }
            public Autodesk.Revit.DB.ForgeTypeId DataTypeOverride
            {
                get => dataTypeOverride;
                set => dataTypeOverride = value;
            }
            public Autodesk.Revit.DB.ForgeTypeId GetGroupTypeId()
            {
                return groupTypeId;
            }
            public void SetGroupTypeId(Autodesk.Revit.DB.ForgeTypeId value)
            {
                groupTypeId = value;
            }
            /// <summary>
            /// Uses the override when present, else derives the type from the GUID. For example,
            /// the Area spec returns SpecTypeId.Area from its override, while Width, with no
            /// override, resolves to SpecTypeId.Length.
            /// </summary>
            public Autodesk.Revit.DB.ForgeTypeId GetEffectiveDataType()
            {
                return DataTypeOverride ?? GetDataType(GetGuid());
            }

            /// <summary>
            /// Only the include flag maps to Yes/No, and only length, width and thickness map to
            /// Length. Every other GUID, unknown ones included, falls back to Text, so Unfolded
            /// width and Description become text parameters.
            /// </summary>
            private static Autodesk.Revit.DB.ForgeTypeId GetDataType(Guid guid)
            {
                if (guid == SegmentParameters.IncludeInScheduleParameterGuid) return SpecTypeId.Boolean.YesNo; if (guid == SegmentParameters.LengthParameterGuid || guid == SegmentParameters.WidthParameterGuid || guid == SegmentParameters.ThicknessParameterGuid) return SpecTypeId.Length; return SpecTypeId.String.Text;
            }

            /// <summary>
            /// Produces text of the form Spec { name = ..., guid = ..., DataTypeOverride = ...,
            /// groupTypeId = ..., DataType = ... }, where DataType is the computed effective type
            /// rather than a stored field.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("Spec");
                sb.Append(" { ");
                // AppendMembers returns true unconditionally, so a space is always written before
                // the closing brace.
                if (AppendMembers(sb)) sb.Append(' ');
                sb.Append('}');
                return sb.ToString();
            }
            private bool AppendMembers(System.Text.StringBuilder builder)
            {
                builder.Append("name");
                builder.Append(" = ");
                builder.Append(GetName());
                builder.Append(", ");
                builder.Append("guid");
                builder.Append(" = ");
                builder.Append(GetGuid().ToString());
                builder.Append(", ");
                builder.Append("DataTypeOverride");
                builder.Append(" = ");
                builder.Append(DataTypeOverride);
                builder.Append(", ");
                builder.Append("groupTypeId");
                builder.Append(" = ");
                builder.Append(GetGroupTypeId());
                builder.Append(", ");
                builder.Append("DataType");
                builder.Append(" = ");
                builder.Append(GetEffectiveDataType());
                return true;
            }

            public static bool operator !=(ParameterSpec left, ParameterSpec right)
            {
                return !(left == right);
            }

            public static bool operator ==(ParameterSpec left, ParameterSpec right)
            {
                return left.Equals(right);
            }

            /// <summary>
            /// Folds each stored field's hash into a running value by multiply-and-add, over the
            /// same four fields Equals compares. The effective data type is left out, since it
            /// follows from the GUID and the override.
            /// </summary>
            public override int GetHashCode()
            {
                const int factor = -1521134295;
                int hash = EqualityComparer<string>.Default.GetHashCode(name);
                hash = hash * factor + EqualityComparer<Guid>.Default.GetHashCode(guid);
                hash = hash * factor + EqualityComparer<ForgeTypeId>.Default.GetHashCode(dataTypeOverride);
                hash = hash * factor + EqualityComparer<ForgeTypeId>.Default.GetHashCode(groupTypeId);
                return hash;
            }

            public override bool Equals(object obj)
            {
                return obj is ParameterSpec other && Equals(other);
            }

            /// <summary>
            /// Specs built separately are equal when name, GUID, override and group all match; a
            /// null override equals only another null override.
            /// </summary>
            public bool Equals(ParameterSpec other)
            {
                return EqualityComparer<string>.Default.Equals(name, other.name)
                    && EqualityComparer<Guid>.Default.Equals(guid, other.guid)
                    && EqualityComparer<ForgeTypeId>.Default.Equals(dataTypeOverride, other.dataTypeOverride)
                    && EqualityComparer<ForgeTypeId>.Default.Equals(groupTypeId, other.groupTypeId);
            }

            /// <summary>
            /// Yields the stored override, not the effective data type, so a spec with no override
            /// deconstructs to null there.
            /// </summary>
            public void Deconstruct(out string name, out Guid guid, out ForgeTypeId dataTypeOverride, out ForgeTypeId groupTypeId)
            {
                name = GetName();
                guid = GetGuid();
                dataTypeOverride = this.DataTypeOverride;
                groupTypeId = GetGroupTypeId();
            }
        }
    }
}
