/*
 * Defines two mutable data carriers with value semantics. InstanceEdit holds one instance's id,
 * label, visibility, size, lock flag, title, caption, and fill and stroke colors.
 * EditInstancesPlan bundles a status value, five lists (ids, SegmentProfile links,
 * PlacementCommand groups, InstanceEdit states and removed ids) and a message. Both classes
 * compare, hash, print, copy and deconstruct by walking their fields in the same fixed order, so
 * Equals and GetHashCode agree only while every field is handled in each of these members. A
 * plan's equality rests on its lists' own Equals, so the InstanceEdit items inside a plan are not
 * compared one by one.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;

namespace Contracts
{
    /// <summary>
    /// Nothing here validates input: null strings, negative or NaN sizes and any colors are stored
    /// as given. Every property has a public setter, so an instance used as a dictionary key or set
    /// element must not be changed while stored, or its hash will no longer match its bucket.
    /// </summary>
    public sealed class InstanceEdit : IEquatable<InstanceEdit>
    {
        /// <summary>
        /// Hiding the backing fields from the debugger means each value shows once, through its
        /// property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid id;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string label;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isVisible;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double width;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double height;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isLocked;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string title;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string caption;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private global::Lormetra.Segments.Domain.ValueObjects.SegmentColor fillColor;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private global::Lormetra.Segments.Domain.ValueObjects.SegmentColor strokeColor;

        /// <summary>
        /// The parameter order here is the order Deconstruct hands values back, and it matches the
        /// field order that Equals and GetHashCode walk.
        /// </summary>
        public InstanceEdit(Guid id, string label, bool isVisible, double width, double height, bool isLocked, string title, string caption,
           global::Lormetra.Segments.Domain.ValueObjects.SegmentColor fillColor, global::Lormetra.Segments.Domain.ValueObjects.SegmentColor strokeColor)
        {
            this.id = id;
            this.label = label;
            this.isVisible = isVisible;
            this.width = width;
            this.height = height;
            this.isLocked = isLocked;
            this.title = title;
            this.caption = caption;
            this.fillColor = fillColor;
            this.strokeColor = strokeColor;
        }

        /// <summary>
        /// The class is sealed, so this is always typeof(InstanceEdit). Equals and GetHashCode
        /// still include it, and two objects are equal only when both report the same contract
        /// type.
        /// </summary>
        private Type EqualityContract
        {
            get
            {
                return typeof(InstanceEdit);
            }
        }

        public System.Guid Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
            }
        }

        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public double Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public bool IsLocked
        {
            get
            {
                return isLocked;
            }
            set
            {
                isLocked = value;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }

        public global::Lormetra.Segments.Domain.ValueObjects.SegmentColor FillColor
        {
            get
            {
                return fillColor;
            }
            set
            {
                fillColor = value;
            }
        }

        public global::Lormetra.Segments.Domain.ValueObjects.SegmentColor StrokeColor
        {
            get
            {
                return strokeColor;
            }
            set
            {
                strokeColor = value;
            }
        }

        /// <summary>
        /// Builds the text from StringTable pieces: a leading piece and an opener, then the
        /// members, then a space and a closing brace. PrintMembers always returns true, so the
        /// space before '}' is always written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Resources.StringTable.StringAt568());
            builder.Append(Resources.StringTable.CachedText034());
            if(this.PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException instead of letting printing overflow the
            // stack when it runs on an already deep call chain.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append(Resources.StringTable.StringAt533());
            // Guid.ToString() with no format argument gives the hyphenated 32-hex-digit form.
            builder.Append(this.Id.ToString());
            builder.Append(Resources.StringTable.StringAt569());
            // A null Label, Title or Caption appends nothing, so null text and empty text print
            // the same.
            builder.Append(this.Label);
            builder.Append(Resources.StringTable.StringAt570());
            builder.Append(this.IsVisible.ToString());
            builder.Append(Resources.StringTable.StringAt571());
            // double.ToString() follows the current culture, so a width of 2.5 prints as "2,5"
            // under a culture whose decimal separator is a comma.
            builder.Append(this.Width.ToString());
            builder.Append(Resources.StringTable.StringAt572());
            builder.Append(this.Height.ToString());
            builder.Append(Resources.StringTable.StringAt573());
            builder.Append(this.IsLocked.ToString());
            builder.Append(Resources.StringTable.StringAt574());
            builder.Append(this.Title);
            builder.Append(Resources.StringTable.StringAt575());
            builder.Append(this.Caption);
            builder.Append(Resources.StringTable.StringAt576());
            builder.Append(this.FillColor.ToString());
            builder.Append(Resources.StringTable.StringAt577());
            builder.Append(this.StrokeColor.ToString());
            return true;
        }

        public static bool operator !=(InstanceEdit left, InstanceEdit right)
        {
            // Defined as the negation of == so the two operators can never disagree.
            return !(left == right);
        }

        public static bool operator ==(InstanceEdit left, InstanceEdit right)
        {
            // Casting to object forces a reference check against null; using == on InstanceEdit
            // here would call this operator again and recurse. Two nulls are equal, null and
            // non-null are not, and otherwise Equals decides.
            return (object) left == null ? (object) right == null : left.Equals(right);
        }

        public override int GetHashCode()
        {
            // Starts from the contract type's hash, then for each field, in Equals order,
            // multiplies the running value by -1521134295 and adds that field's hash. The products
            // wrap around under unchecked integer arithmetic. A null string contributes 0. String
            // hash codes are not guaranteed stable across processes, so this value must not be
            // persisted.
            return (((((((((System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + 
                System.Collections.Generic.EqualityComparer<global::System.Guid>.Default.GetHashCode(this.id)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.String>.Default.GetHashCode(this.label)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.Boolean>.Default.GetHashCode(this.isVisible)) * -1521134295 + 
                System.Collections.Generic.EqualityComparer<global::System.Double>.Default.GetHashCode(this.width)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.Double>.Default.GetHashCode(this.height)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.Boolean>.Default.GetHashCode(this.isLocked)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.String>.Default.GetHashCode(this.title)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.String>.Default.GetHashCode(this.caption)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::Lormetra.Segments.Domain.ValueObjects.SegmentColor>.Default.GetHashCode(this.fillColor)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::Lormetra.Segments.Domain.ValueObjects.SegmentColor>.Default.GetHashCode(this.strokeColor);
        }

        public override bool Equals(object other)
        {
            // Any argument that is not an InstanceEdit becomes null through 'as', so comparing
            // with another type returns false rather than throwing.
            return this.Equals(other as InstanceEdit);
        }

        public bool Equals(InstanceEdit other)
        {
            // Returns true at once for the same reference, rejects null, then compares field by
            // field and stops at the first difference. Strings compare ordinally and
            // case-sensitively, and doubles use double.Equals, so a width of NaN equals NaN here
            // even though NaN == NaN is false.
            return (object) this == (object) other || (object) other != null && 
                this.EqualityContract == other.EqualityContract && 
                System.Collections.Generic.EqualityComparer<global::System.Guid>.Default.Equals(this.id, other.id) && 
                System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(this.label, other.label) && 
                System.Collections.Generic.EqualityComparer<global::System.Boolean>.Default.Equals(this.isVisible, other.isVisible) && 
                System.Collections.Generic.EqualityComparer<global::System.Double>.Default.Equals(this.width, other.width) && 
                System.Collections.Generic.EqualityComparer<global::System.Double>.Default.Equals(this.height, other.height) && 
                System.Collections.Generic.EqualityComparer<global::System.Boolean>.Default.Equals(this.isLocked, other.isLocked) && 
                System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(this.title, other.title) && 
                System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(this.caption, other.caption) && 
                System.Collections.Generic.EqualityComparer<global::Lormetra.Segments.Domain.ValueObjects.SegmentColor>.Default.Equals(this.fillColor, other.fillColor) && 
                System.Collections.Generic.EqualityComparer<global::Lormetra.Segments.Domain.ValueObjects.SegmentColor>.Default.Equals(this.strokeColor, other.strokeColor);
        }

        /// <summary>
        /// Returns a new object whose fields are assigned from this one. Setting a property on the
        /// clone later does not touch the original, because each setter only replaces the clone's
        /// own field.
        /// </summary>
        public InstanceEdit Clone()
        {
            return new InstanceEdit(this);
        }

        /// <summary>
        /// Only Clone calls this constructor. It copies the fields directly and skips the property
        /// setters.
        /// </summary>
        private InstanceEdit(InstanceEdit original)
        {
            this.id = original.id;
            this.label = original.label;
            this.isVisible = original.isVisible;
            this.width = original.width;
            this.height = original.height;
            this.isLocked = original.isLocked;
            this.title = original.title;
            this.caption = original.caption;
            this.fillColor = original.fillColor;
            this.strokeColor = original.strokeColor;
        }

        /// <summary>
        /// Lets callers write var (id, label, isVisible, width, height, isLocked, title, caption,
        /// fill, stroke) = edit; the values come back in constructor order through the public
        /// getters.
        /// </summary>
        public void Deconstruct(
            out Guid id,
            out string label,
            out bool isVisible,
            out double width,
            out double height,
            out bool isLocked,
            out string title,
            out string caption,
            out global::Lormetra.Segments.Domain.ValueObjects.SegmentColor fillColor,
            out global::Lormetra.Segments.Domain.ValueObjects.SegmentColor strokeColor)
        {
            id = this.Id;
            label = this.Label;
            isVisible = this.IsVisible;
            width = this.Width;
            height = this.Height;
            isLocked = this.IsLocked;
            title = this.Title;
            caption = this.Caption;
            fillColor = this.FillColor;
            strokeColor = this.StrokeColor;
        }
    }

    /// <summary>
    /// Carries a status, five lists and a message. Nothing checks that the lists are non-null or
    /// that ids, states and removedIds relate to each other in any way; callers must keep any such
    /// relation themselves.
    /// </summary>
    public sealed class EditInstancesPlan : IEquatable<EditInstancesPlan>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private f status;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Collections.Generic.IReadOnlyList<Guid> ids;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Collections.Generic.IReadOnlyList<global::Model.SegmentProfile> links;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Collections.Generic.IReadOnlyList<global::Model.PlacementCommand> groups;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Collections.Generic.IReadOnlyList<InstanceEdit> states;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Collections.Generic.IReadOnlyList<System.Guid> removedIds;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string message;

        /// <summary>
        /// The lists are stored as given, not copied. A caller that keeps a mutable List&lt;T&gt;
        /// reference and later changes it also changes what this plan reports.
        /// </summary>
        public EditInstancesPlan(
          f status,
          System.Collections.Generic.IReadOnlyList<Guid> ids,
          System.Collections.Generic.IReadOnlyList<global::Model.SegmentProfile> links,
          System.Collections.Generic.IReadOnlyList<global::Model.PlacementCommand> groups,
          System.Collections.Generic.IReadOnlyList<InstanceEdit> states,
          System.Collections.Generic.IReadOnlyList<Guid> removedIds,
          string Message)
        {
            this.status = status;
            this.ids = ids;
            this.links = links;
            this.groups = groups;
            this.states = states;
            this.removedIds = removedIds;
            this.message = Message;
        }

        /// <summary>
        /// Always typeof(EditInstancesPlan) because the class is sealed; it is still compared and
        /// hashed like every other field.
        /// </summary>
        private Type EqualityContract
        {
            get
            {
                return typeof(EditInstancesPlan);
            }
        }

        public f Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }

        public System.Collections.Generic.IReadOnlyList<Guid> Ids
        {
            get
            {
                return this.ids;
            }
            set
            {
                this.ids = value;
            }
        }

        public System.Collections.Generic.IReadOnlyList<global::Model.SegmentProfile> Links
        {
            get
            {
                return this.links;
            }
            set
            {
                this.links = value;
            }
        }

        public System.Collections.Generic.IReadOnlyList<global::Model.PlacementCommand> Groups
        {
            get
            {
                return this.groups;
            }
            set
            {
                this.groups = value;
            }
        }

        public System.Collections.Generic.IReadOnlyList<InstanceEdit> States
        {
            get
            {
                return this.states;
            }
            set
            {
                this.states = value;
            }
        }

        public System.Collections.Generic.IReadOnlyList<System.Guid> RemovedIds
        {
            get
            {
                return this.removedIds;
            }
            set
            {
                this.removedIds = value;
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }

        /// <summary>
        /// Same layout as InstanceEdit.ToString: a leading piece, an opener, the members, then a
        /// space and '}', with the space always present because PrintMembers returns true.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Resources.StringTable.StringAt578());
            builder.Append(Resources.StringTable.CachedText034());
            if (this.PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            // Guards against stack exhaustion when printing is reached from a deep call chain; it
            // throws rather than crashing the process.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append(Resources.StringTable.StringAt542());
            builder.Append(this.Status.ToString());
            builder.Append(Resources.StringTable.StringAt544());
            // Appending a list as an object calls its ToString. For List<T> or an array that
            // yields the type name rather than the items, so the printed plan does not show list
            // contents.
            builder.Append((object)this.Ids);
            builder.Append(Resources.StringTable.StringAt579());
            builder.Append((object)this.Links);
            builder.Append(Resources.StringTable.StringAt580());
            builder.Append((object)this.Groups);
            builder.Append(Resources.StringTable.StringAt581());
            builder.Append((object)this.States);
            builder.Append(Resources.StringTable.StringAt582());
            builder.Append((object)this.RemovedIds);
            builder.Append(Resources.StringTable.StringAt548());
            // A null Message appends nothing, and the text ends right after its label piece.
            builder.Append((object)this.Message);
            return true;
        }

        public static bool operator !=(EditInstancesPlan left, EditInstancesPlan right)
        {
            return !(left == right);
        }

        public static bool operator ==(EditInstancesPlan left, EditInstancesPlan right)
        {
            // Casts to object keep the null checks from re-entering this operator; two null plans
            // are equal.
            return (object)left == null ? (object)right == null : left.Equals(right);
        }

        public override int GetHashCode()
        {
            // Same multiply-and-add scheme as InstanceEdit.GetHashCode. Each list contributes its
            // own GetHashCode, which for List<T> and arrays is identity-based, so two plans with
            // equal contents held in separate list objects will generally hash differently. A null
            // list contributes 0.
            return ((((((System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 +
                System.Collections.Generic.EqualityComparer<f>.Default.GetHashCode(this.status)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>>.Default.GetHashCode(this.ids)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Model.SegmentProfile>>.Default.GetHashCode(this.links)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Model.PlacementCommand>>.Default.GetHashCode(this.groups)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<InstanceEdit>>.Default.GetHashCode(this.states)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>>.Default.GetHashCode(this.removedIds)) * -1521134295 +
                System.Collections.Generic.EqualityComparer<global::System.String>.Default.GetHashCode(this.message);
        }

        public override bool Equals(object other)
        {
            return this.Equals(other as EditInstancesPlan);
        }

        /// <summary>
        /// Compares the lists with the list objects' own Equals. List&lt;T&gt; and arrays do not
        /// override it, so this is reference equality: two plans are equal only when they share the
        /// same list instances, or both hold null, besides matching status and message.
        /// </summary>
        public bool Equals(EditInstancesPlan other)
        {
            return (object)this == (object)other || (object)other != null && 
                this.EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<f>.Default.Equals(this.status, other.status) && 
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>>.Default.Equals(this.ids, other.ids) && 
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Model.SegmentProfile>>.Default.Equals(this.links, other.links) && 
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Model.PlacementCommand>>.Default.Equals(this.groups, other.groups) && 
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<InstanceEdit>>.Default.Equals(this.states, other.states) && 
                System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>>.Default.Equals(this.removedIds, other.removedIds) && 
                System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(this.message, other.message);
        }

        /// <summary>
        /// The copy shares every list instance with the original, so changing a list through its
        /// concrete type shows up in both. Assigning a new list to a property of the clone affects
        /// only the clone.
        /// </summary>
        public EditInstancesPlan Clone()
        {
            return new EditInstancesPlan(this);
        }

        private EditInstancesPlan(EditInstancesPlan original)
        {
            this.status = original.status;
            this.ids = original.ids;
            this.links = original.links;
            this.groups = original.groups;
            this.states = original.states;
            this.removedIds = original.removedIds;
            this.message = original.message;
        }

        /// <summary>
        /// Returns values in constructor order, so var (status, ids, links, groups, states,
        /// removedIds, message) = plan mirrors the constructor call. The lists come back as the
        /// same instances the plan holds.
        /// </summary>
        public void Deconstruct(out f status,
          out System.Collections.Generic.IReadOnlyList<Guid> ids,
          out System.Collections.Generic.IReadOnlyList<global::Model.SegmentProfile> links,
          out System.Collections.Generic.IReadOnlyList<global::Model.PlacementCommand> groups,
          out System.Collections.Generic.IReadOnlyList<InstanceEdit> states,
          out System.Collections.Generic.IReadOnlyList<Guid> removedIds,
          out string Message)
        {
            status = this.Status;
            ids = this.Ids;
            links = this.Links;
            groups = this.Groups;
            states = this.States;
            removedIds = this.RemovedIds;
            Message = this.Message;
        }
    }
}
