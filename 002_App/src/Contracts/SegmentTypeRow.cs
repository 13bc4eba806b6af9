/*
 * Holds one segment type's scalar values in mutable fields and gives the row value semantics: two
 * rows are equal, and hash alike, when every field matches. Fields are read and written through
 * Get/Set method pairs, or through a property for the description and the unfolded width.
 * Equality, hashing, text output and deconstruction all walk the same thirteen fields in
 * declaration order. Clone goes through a private copy constructor, and Deconstruct returns values
 * in constructor parameter order, so a deconstructed row can be rebuilt into an equal one. Because
 * every field stays settable, changing one after the row is stored as a dictionary key or set
 * member changes its hash.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace Contracts
{
    /// <summary>Scalar section properties that are not part of the footprint.</summary>
    public sealed class SegmentTypeRow : IEquatable<SegmentTypeRow>
    {
        /// <summary>
        /// Every field takes part in Equals, GetHashCode and PrintMembers, so a new field also has
        /// to be added there, in the copy constructor and in Deconstruct, or equal-looking rows
        /// will compare or print differently.
        /// </summary>
        private Guid id;
        private string label;
        private string details;
        private InstanceMode origin;
        private double length;
        private double width;
        private double height;
        private string expandedWidth;
        private string caption;
        private string tag;
        private SegmentColor color;
        private bool visible;
        private int level;

        /// <summary>
        /// Arguments are stored unchecked: null strings, negative or NaN sizes and any level are
        /// kept as given. The description is stored in details and the unfolded width in expandedWidth.
        /// </summary>
        public SegmentTypeRow(
            Guid id,
            string label,
            string description,
            InstanceMode origin,
            double length,
            double width,
            double height,
            string unfoldedWidth,
            string caption,
            string tag,
            SegmentColor color,
            bool visible,
            int level)
        {
            this.id = id;
            this.label = label;
            details = description;
            this.origin = origin;
            this.length = length;
            this.width = width;
            this.height = height;
            expandedWidth = unfoldedWidth;
            this.caption = caption;
            this.tag = tag;
            this.color = color;
            this.visible = visible;
            this.level = level;
        }

        /// <summary>
        /// Copies each field one for one, so the result equals the original, and replacing a value
        /// in the copy through a setter leaves the original unchanged.
        /// </summary>
        private SegmentTypeRow(SegmentTypeRow original)
        {
            id = original.id;
            label = original.label;
            details = original.details;
            origin = original.origin;
            length = original.length;
            width = original.width;
            height = original.height;
            expandedWidth = original.expandedWidth;
            caption = original.caption;
            tag = original.tag;
            color = original.color;
            visible = original.visible;
            level = original.level;
        }

        /// <summary>
        /// The class is sealed, so this always yields typeof(SegmentTypeRow); Equals still compares
        /// it, and GetHashCode seeds its fold from its hash.
        /// </summary>
        private Type EqualityContract
        {
            get { return typeof(SegmentTypeRow); }
        }

        public Guid GetId() { return id; }

        public void SetId(Guid value) { id = value; }

        public string GetLabel() { return label; }

        public void SetLabel(string value) { label = value; }

        public string Details
        {
            get { return details; }
            set { details = value; }
        }

        public InstanceMode GetOrigin() { return origin; }

        public void SetOrigin(InstanceMode value) { origin = value; }

        public double GetLength() { return length; }

        public void SetLength(double value) { length = value; }

        public double GetWidth() { return width; }

        public void SetWidth(double value) { width = value; }

        public double GetHeight() { return height; }

        public void SetHeight(double value) { height = value; }

        public string ExpandedWidth
        {
            get { return expandedWidth; }
            set { expandedWidth = value; }
        }

        public string GetCaption() { return caption; }

        public void SetCaption(string value) { caption = value; }

        public string GetTag() { return tag; }

        public void SetTag(string value) { tag = value; }

        public SegmentColor GetColor() { return color; }

        public void SetColor(SegmentColor value) { color = value; }

        public bool IsVisible() { return visible; }

        public void SetVisible(bool value) { visible = value; }

        public int GetLevel() { return level; }

        public void SetLevel(int value) { level = value; }

        /// <summary>
        /// Output is the type label from StringTable, an opening text, the member list, then a
        /// space and '}'; PrintMembers returns true unconditionally, so the space is always
        /// written.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(StringTable.StringAt614());
            builder.Append(StringTable.CachedText034());
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Writes each field after its own StringTable label, in declaration order.
        /// EnsureSufficientExecutionStack throws InsufficientExecutionStackException rather than
        /// letting deeply nested formatting overflow the stack. The Guid, enum, numbers, color and
        /// flag go through ToString, so the doubles follow the current culture. Strings are
        /// appended as objects, so a null label, description, unfolded width, caption or tag adds
        /// nothing after its label.
        /// </summary>
        private bool PrintMembers(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append(StringTable.StringAt597());
            builder.Append(GetId().ToString());
            builder.Append(StringTable.StringAt569());
            builder.Append((object)GetLabel());
            builder.Append(StringTable.StringAt471());
            builder.Append((object)Details);
            builder.Append(StringTable.StringAt615());
            builder.Append(GetOrigin().ToString());
            builder.Append(StringTable.StringAt435());
            builder.Append(GetLength().ToString());
            builder.Append(StringTable.StringAt616());
            builder.Append(GetWidth().ToString());
            builder.Append(StringTable.CachedText038());
            builder.Append(GetHeight().ToString());
            builder.Append(StringTable.StringAt475());
            builder.Append((object)ExpandedWidth);
            builder.Append(StringTable.StringAt476());
            builder.Append((object)GetCaption());
            builder.Append(StringTable.StringAt436());
            builder.Append((object)GetTag());
            builder.Append(StringTable.StringAt598());
            builder.Append(GetColor().ToString());
            builder.Append(StringTable.StringAt617());
            builder.Append(IsVisible().ToString());
            builder.Append(StringTable.StringAt599());
            builder.Append(GetLevel().ToString());
            return true;
        }

        /// <summary>
        /// Gives true for the same instance or for both null, false for a null left with a non-null
        /// right, and otherwise lets Equals decide, which returns false for a null right.
        /// </summary>
        public static bool operator ==(SegmentTypeRow left, SegmentTypeRow right)
        {
            return ReferenceEquals(left, right) || ((object)left != null && left.Equals(right));
        }

        public static bool operator !=(SegmentTypeRow left, SegmentTypeRow right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Starts from the hash of EqualityContract and folds in each field as hash * factor +
        /// fieldHash, with wraparound allowed by unchecked, so field order changes the result: a
        /// running hash of 1 followed by a field hashing to 0 gives -1521134295. Null strings hash
        /// to 0 through EqualityComparer&lt;string&gt;.Default. Equal rows always get equal hashes
        /// because the same fields and comparers are used as in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            const int factor = -1521134295;
            unchecked
            {
                int hash = EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
                hash = hash * factor + EqualityComparer<Guid>.Default.GetHashCode(id);
                hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(label);
                hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(details);
                hash = hash * factor + EqualityComparer<InstanceMode>.Default.GetHashCode(origin);
                hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(length);
                hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(width);
                hash = hash * factor + EqualityComparer<double>.Default.GetHashCode(height);
                hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(expandedWidth);
                hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(caption);
                hash = hash * factor + EqualityComparer<string>.Default.GetHashCode(tag);
                hash = hash * factor + EqualityComparer<SegmentColor>.Default.GetHashCode(color);
                hash = hash * factor + EqualityComparer<bool>.Default.GetHashCode(visible);
                hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(level);
                return hash;
            }
        }

        /// <summary>
        /// Any object of another type, or null, becomes null through the cast and therefore
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as SegmentTypeRow);
        }

        /// <summary>
        /// Compares fields in declaration order and stops at the first difference. Sizes are
        /// compared with double.Equals, so two NaN values count as equal, and so do 0.0 and -0.0.
        /// Strings are compared ordinally and case-sensitively, with two nulls equal.
        /// </summary>
        public bool Equals(SegmentTypeRow other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if ((object)other == null || EqualityContract != other.EqualityContract)
            {
                return false;
            }
            return EqualityComparer<Guid>.Default.Equals(id, other.id)
                && EqualityComparer<string>.Default.Equals(label, other.label)
                && EqualityComparer<string>.Default.Equals(details, other.details)
                && EqualityComparer<InstanceMode>.Default.Equals(origin, other.origin)
                && EqualityComparer<double>.Default.Equals(length, other.length)
                && EqualityComparer<double>.Default.Equals(width, other.width)
                && EqualityComparer<double>.Default.Equals(height, other.height)
                && EqualityComparer<string>.Default.Equals(expandedWidth, other.expandedWidth)
                && EqualityComparer<string>.Default.Equals(caption, other.caption)
                && EqualityComparer<string>.Default.Equals(tag, other.tag)
                && EqualityComparer<SegmentColor>.Default.Equals(color, other.color)
                && EqualityComparer<bool>.Default.Equals(visible, other.visible)
                && EqualityComparer<int>.Default.Equals(level, other.level);
        }

        /// <summary>
        /// Returns a separate instance that is equal to this one, so later setter calls on either
        /// row do not show in the other.
        /// </summary>
        public SegmentTypeRow Clone()
        {
            return new SegmentTypeRow(this);
        }

        /// <summary>
        /// Out values follow the constructor's parameter order, so deconstructing a row and passing
        /// the values straight back to the constructor produces a row equal to this one.
        /// </summary>
        public void Deconstruct(
            out Guid id,
            out string label,
            out string description,
            out InstanceMode origin,
            out double length,
            out double width,
            out double height,
            out string unfoldedWidth,
            out string caption,
            out string tag,
            out SegmentColor color,
            out bool visible,
            out int level)
        {
            id = GetId();
            label = GetLabel();
            description = Details;
            origin = GetOrigin();
            length = GetLength();
            width = GetWidth();
            height = GetHeight();
            unfoldedWidth = ExpandedWidth;
            caption = GetCaption();
            tag = GetTag();
            color = GetColor();
            visible = IsVisible();
            level = GetLevel();
        }
    }
}
