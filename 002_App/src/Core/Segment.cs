/*
 * Defines a closed family of immutable value types with equality and text output built by hand.
 * Each subclass reports its own EqualityType. Base equality compares only that type, and each
 * subclass adds its string fields to Equals and GetHashCode. ToString chains through
 * AppendMembers. Duplicate copies a value through a private copy constructor.
 */
namespace Core {
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Collections.Generic;
    /// <summary>
    /// Equality first requires matching EqualityType, so instances of different subclasses never
    /// compare equal even with identical strings.
    /// </summary>
    public abstract class Segment : IEquatable<Segment> {
        public abstract Segment Duplicate();
        /// <summary>
        /// Each subclass overrides this. Equality and the base hash both depend on it.
        /// </summary>
        protected virtual Type EqualityType => typeof(Segment);
        /// <summary>
        /// Factory methods returning the base type. The arguments are stored as given, null
        /// included.
        /// </summary>
        public static Segment CreateNamedPair(string name, string value) {
            return new NamedPair(name, value);
        }
        public static Segment CreatePair(string tag, string value) {
            return new TaggedPair(tag, value);
        }
        /// <summary>
        /// A subclass that adds no members prints "Segment {}". Members append with a leading
        /// space, and a trailing space is added before the closing brace.
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder();
            sb.Append(nameof(Segment));
            sb.Append(' ');
            sb.Append('{');
            if (AppendMembers(sb)) {
                sb.Append(' ');
            }
            sb.Append('}');
            return sb.ToString();
        }
        protected virtual bool AppendMembers(StringBuilder sb) {
            return false;
        }
        public static bool operator !=(Segment left, Segment right) {
            return !(left == right);
        }
        /// <summary>
        /// Two nulls are equal. A null left with a non-null right is false without calling Equals.
        /// </summary>
        public static bool operator ==(Segment left, Segment right) {
            return ReferenceEquals(left, right) || !ReferenceEquals(left, null) && left.Equals(right);
        }
        /// <summary>
        /// Hashes only the type, which matches base Equals comparing only the type.
        /// </summary>
        public override int GetHashCode() {
            return EqualityComparer<Type>.Default.GetHashCode(this.EqualityType);
        }
        public override bool Equals(object obj) {
            return Equals(obj as Segment);
        }
        /// <summary>
        /// Called by subclasses through base.Equals to get the type check.
        /// </summary>
        public virtual bool Equals(Segment other) {
            return ReferenceEquals(this, other) || !ReferenceEquals(other, null) && this.EqualityType == other.EqualityType;
        }
        /// <summary>
        /// The copy constructor carries no state, since the base has no fields.
        /// </summary>
        protected Segment(Segment other) { }
        protected Segment() { }
        /// <summary>
        /// Shared instance of the memberless subclass. Any NullPair equals it, because NullPair
        /// equality reduces to the type check.
        /// </summary>
        public static readonly Segment NoOp = new NullPair();
        /// <summary>
        /// Has no fields, so every NullPair equals every other and all share one hash code.
        /// </summary>
        public sealed class NullPair : Segment, IEquatable<NullPair> {
            protected override Type EqualityType {
                get {
                    return typeof(NullPair);
                }
            }
            /// <summary>
            /// Prints "NullPair {}", because the base AppendMembers returns false and no space is
            /// added.
            /// </summary>
            public override string ToString() {
                var sb = new StringBuilder();
                sb.Append(nameof(NullPair));
                sb.Append(' ');
                sb.Append('{');
                if (AppendMembers(sb)) {
                    sb.Append(' ');
                }
                sb.Append('}');
                return sb.ToString();
            }
            protected override bool AppendMembers(StringBuilder sb) {
                return base.AppendMembers(sb);
            }
            public static bool operator !=(NullPair left, NullPair right) {
                return !(left == right);
            }
            public static bool operator ==(NullPair left, NullPair right) {
                return ReferenceEquals(left, right) || !ReferenceEquals(left, null) && left.Equals(right);
            }
            public override int GetHashCode() {
                return base.GetHashCode();
            }
            public override bool Equals(object obj) {
                return Equals(obj as NullPair);
            }
            /// <summary>
            /// Sealing routes Segment-typed comparisons through Equals(object), whose as-cast
            /// yields null for other subclasses and so returns false.
            /// </summary>
            public sealed override bool Equals(Segment other) => Equals((object)other);
            /// <summary>
            /// Reference identity, or else the base type check; a null other fails the base null
            /// check.
            /// </summary>
            public bool Equals(NullPair other) {
                return ReferenceEquals(this, other) ||
                       base.Equals(other);
            }
            /// <summary>
            /// Returns a new instance, not the shared NoOp.
            /// </summary>
            public override Segment Duplicate() {
                return new NullPair(this);
            }
            private NullPair(NullPair other) : base(other) { }
            public NullPair() { }
        }
        /// <summary>
        /// A name and value pair. Both strings take part in equality, hashing and text output.
        /// </summary>
        public sealed class NamedPair : Segment, IEquatable<NamedPair> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _Name;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _Value;
            /// <summary>
            /// The init accessors allow object-initializer syntax and let the private copy
            /// constructor assign the fields.
            /// </summary>
            public string Name { get => _Name; init => _Name = value; }
            public string Value { get => _Value; init => _Value = value; }
            public NamedPair(string name, string value) : base() {
                _Name = name;
                _Value = value;
            }

            protected override Type EqualityType => typeof(NamedPair);

            public override string ToString() {
                var sb = new StringBuilder();
                sb.Append(nameof(NamedPair));
                sb.Append(' ');
                sb.Append('{');
                if (AppendMembers(sb)) {
                    sb.Append(' ');
                }
                sb.Append('}');
                return sb.ToString();
            }
            /// <summary>
            /// Produces " Name = a, Value = b", so ToString gives "NamedPair { Name = a, Value = b
            /// }". Null strings append nothing after the equals sign.
            /// </summary>
            protected override bool AppendMembers(StringBuilder sb) {
                if (base.AppendMembers(sb)) {
                    sb.Append(',');
                }
                sb.Append(' ');
                sb.Append(nameof(Name));
                sb.Append(' ');
                sb.Append('=');
                sb.Append(' ');
                sb.Append(this.Name);
                sb.Append(',');
                sb.Append(' ');
                sb.Append(nameof(Value));
                sb.Append(' ');
                sb.Append('=');
                sb.Append(' ');
                sb.Append(this.Value);
                return true;
            }
            public static bool operator !=(NamedPair left, NamedPair right) {
                return !(left == right);
            }
            public static bool operator ==(NamedPair left, NamedPair right) {
                return ReferenceEquals(left, right) || !ReferenceEquals(left, null) && left.Equals(right);
            }
            /// <summary>
            /// Mixes the type hash with both field hashes using a fixed multiplier. Null strings
            /// hash to 0 through EqualityComparer.
            /// </summary>
            public override int GetHashCode() {
                // Name, Value
                return ((((base.GetHashCode() * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.Name)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.Value));
            }
            public override bool Equals(object obj) {
                return Equals(obj as NamedPair);
            }
            public sealed override bool Equals(Segment other) => Equals((object)other);
            /// <summary>
            /// The base call checks for null and the type, then the strings are compared ordinally
            /// and case-sensitively.
            /// </summary>
            public bool Equals(NamedPair other) {
                return ReferenceEquals(this, other) ||
                        base.Equals(other) &&
                        EqualityComparer<string>.Default.Equals(this.Name, other.Name) &&
                        EqualityComparer<string>.Default.Equals(this.Value, other.Value);
            }
            public override Segment Duplicate() {
                return new NamedPair(this);
            }
            /// <summary>
            /// Copies the string references; strings are immutable, so the copy cannot diverge from
            /// the source.
            /// </summary>
            private NamedPair(NamedPair other) : base(other) {
                    Name = other.Name;
                    Value = other.Value;
            }
            /// <summary>
            /// Enables positional unpacking such as var (name, value) = pair.
            /// </summary>
            public void Deconstruct(out string name, out string value) {
                name = Name;
                value = Value;
            }
        }
        /// <summary>
        /// A tag and value pair with the same equality, hashing, text and copy rules as NamedPair.
        /// The subclasses never equal each other because their EqualityType values differ.
        /// </summary>
        public sealed class TaggedPair : Segment, IEquatable<TaggedPair> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _Tag;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string _Value;
            public string Tag { get => _Tag; init => _Tag = value; }
            public string Value { get => _Value; init => _Value = value; }
            public TaggedPair(string tag, string value) : base() {
                _Tag = tag;
                _Value = value;
            }
            protected override Type EqualityType => typeof(TaggedPair);

            public override string ToString() {
                var sb = new StringBuilder();
                sb.Append(nameof(TaggedPair));
                sb.Append(' ');
                sb.Append('{');
                if (AppendMembers(sb)) {
                    sb.Append(' ');
                }
                sb.Append('}');
                return sb.ToString();
            }
            /// <summary>
            /// Produces " Tag = t, Value = v", so ToString gives "TaggedPair { Tag = t, Value = v
            /// }".
            /// </summary>
            protected override bool AppendMembers(StringBuilder sb) {
                if (base.AppendMembers(sb)) {
                    sb.Append(',');
                }
                sb.Append(' ');
                sb.Append(nameof(Tag));
                sb.Append(' ');
                sb.Append('=');
                sb.Append(' ');
                sb.Append(this.Tag);
                sb.Append(',');
                sb.Append(' ');
                sb.Append(nameof(Value));
                sb.Append(' ');
                sb.Append('=');
                sb.Append(' ');
                sb.Append(this.Value);
                return true;
            }
            public static bool operator !=(TaggedPair left, TaggedPair right) {
                return !(left == right);
            }
            public static bool operator ==(TaggedPair left, TaggedPair right) {
                return ReferenceEquals(left, right) || !ReferenceEquals(left, null) && left.Equals(right);
            }
            /// <summary>
            /// Uses the same mixing scheme as NamedPair. Equal strings in the two subclasses still
            /// differ through the type hash.
            /// </summary>
            public override int GetHashCode() {
                // Tag, Value
                return ((((base.GetHashCode() * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.Tag)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.Value));
            }
            public override bool Equals(object obj) {
                return Equals(obj as TaggedPair);
            }
            public sealed override bool Equals(Segment other) => Equals((object)other);
            /// <summary>
            /// Requires matching type, then an ordinal match on both Tag and Value.
            /// </summary>
            public bool Equals(TaggedPair other) {
                return ReferenceEquals(this, other) ||
                        base.Equals(other) &&
                        EqualityComparer<string>.Default.Equals(this.Tag, other.Tag) &&
                        EqualityComparer<string>.Default.Equals(this.Value, other.Value);
            }
            /// <summary>
            /// The copy compares equal to the source but is a distinct reference.
            /// </summary>
            public override Segment Duplicate() {
                return new TaggedPair(this);
            }
            private TaggedPair(TaggedPair other) : base(other) {
                    Tag = other.Tag;
                    Value = other.Value;
            }
            public void Deconstruct(out string tag, out string value) {
                tag = Tag;
                value = Value;
            }
        }
    }
}
