/*
 * Defines a closed family of segment conditions: an abstract root and seven sealed nested kinds,
 * each holding its own fields behind getter and setter method pairs. Callers build instances
 * through the static Create overloads, or through NoOp for the fieldless kind, and get them back
 * typed as the root. Equality and hashing work in two layers. The root compares and hashes only
 * the runtime kind, reported by ConditionType, and each kind adds its own fields in declaration
 * order. Text output follows one shape for every kind: ToString writes a name piece and an opening
 * piece, then asks AppendDetails for the field text, and closes with '}'. Clone and Deconstruct
 * both copy every field through the private copy constructors and the getters.
 */
using System;
using System.Collections.Generic;
using Lormetra.Segments.Domain.ValueObjects;
using Model;
using Resources;

namespace App.Segments
{
    /// <summary>
    /// Abstract root of the family. Two conditions are equal only when their ConditionType values
    /// match, and for the field-bearing kinds only when every field matches too. The root holds no
    /// state of its own.
    /// </summary>
    public abstract class SegmentCondition : IEquatable<SegmentCondition>
	{
        /// <summary>
        /// Each of the seven nested kinds overrides this by passing itself to its private copy
        /// constructor. The result is a new instance of the same kind that compares equal to the
        /// source.
        /// </summary>
        public abstract SegmentCondition Clone();

        /// <summary>
        /// Type of the instance
        /// </summary>
        protected virtual Type ConditionType
            => typeof(SegmentCondition);

        /// <summary>
        /// Wraps the value in a ValueCondition. The return type is the root, so callers must cast
        /// or pattern-match to reach Value() or Deconstruct.
        /// </summary>
        public static SegmentCondition Create(
            K value
        )
        {
            return new SegmentCondition.ValueCondition(
                value: value
            );
        }
        /// <summary>
        /// Wraps the command in a TargetCondition. The argument is stored exactly as passed, with
        /// no null check.
        /// </summary>
        public static SegmentCondition Create(
            PlacementCommand target
        )
        {
            return new SegmentCondition.TargetCondition(
                target: target
            );
        }
        /// <summary>
        /// Produces an IdCondition. Every Guid value is accepted unchanged.
        /// </summary>
        public static SegmentCondition Create(
            System.Guid id
        )
        {
            return new SegmentCondition.IdCondition(
                id: id
            );
        }
        /// <summary>
        /// Integer arguments convert implicitly to double, so Create(0, 10) yields a RangeCondition
        /// with minimum 0.0 and maximum 10.0. No ordering is enforced, so Create(10, 0) is stored
        /// with the bounds reversed.
        /// </summary>
        public static SegmentCondition Create(
            double minimum, double maximum
        )
        {
            return new SegmentCondition.RangeCondition(
                minimum: minimum, maximum: maximum
            );
        }
        /// <summary>
        /// The two string parameters sit between the two color parameters. Passing name and tag in
        /// swapped order therefore compiles without complaint. Null strings are stored and later
        /// compare equal to each other.
        /// </summary>
        public static SegmentCondition Create(
            string name, SegmentColor startColor, string tag, SegmentColor endColor
        )
        {
            return new SegmentCondition.ColorRangeCondition(
                name: name, startColor: startColor, tag: tag, endColor: endColor
            );
        }
        /// <summary>
        /// Two bool parameters follow each other, so only their position decides which flag is set.
        /// Create(t, 0.5, "x", c, true, false) gives isNegated true and isInclusive false. Named
        /// arguments avoid mixing them up.
        /// </summary>
        public static SegmentCondition Create(
            PlacementCommand target, double threshold, string label, SegmentColor color, bool isNegated, bool isInclusive
        )
        {
            return new SegmentCondition.FullCondition(
                target: target, threshold: threshold, label: label, color: color, isNegated: isNegated, isInclusive: isInclusive
            );
        }
        /// <summary>
        /// Every nested kind overrides ToString, so this version only runs for a subclass that does
        /// not. The output shape is a name piece, an opening piece, the details, an optional space,
        /// then '}'.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder ___stringBuilder = new System.Text.StringBuilder();

            ___stringBuilder.Append(StringTable.StringAt454());
            ___stringBuilder.Append(StringTable.CachedText034());
            // AppendDetails reports whether it wrote anything. The space before '}' is added only
            // in that case, so a kind with no details closes directly after the opening piece.
            if (this.AppendDetails(___stringBuilder))
            {
                ___stringBuilder.Append(' ');
            }
            ___stringBuilder.Append('}');
            return ___stringBuilder.ToString();
        }

        /// <summary>
        /// Extension hook for the field text. The root writes nothing and returns false. Overrides
        /// call this first and add a separator only when a lower level already wrote something, so
        /// the text never starts with a stray separator.
        /// </summary>
        protected virtual bool AppendDetails(System.Text.StringBuilder builder)
        {
            return false;
        }
        
        /// <summary>
        /// Defined as the negation of ==, so the two operators can never disagree.
        /// </summary>
        public static bool operator !=(SegmentCondition left, SegmentCondition right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Two null references are equal through ReferenceEquals, and a null left side against a
        /// non-null right side gives false. Otherwise the virtual Equals runs on the left operand's
        /// runtime kind. Two root-typed references therefore still compare fields.
        /// </summary>
        public static bool operator ==(SegmentCondition left, SegmentCondition right)
        {
            return object.ReferenceEquals(left, right) || (left is not null && left.Equals(right));
        }
        
        /// <summary>
        /// Hashes only the kind. Subclasses fold their fields on top of this, and equal instances
        /// always share a kind, so equal instances get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return EqualityComparer<Type>.Default.GetHashCode(this.ConditionType);
        }
        
        /// <summary>
        /// The 'as' cast turns any argument that is not a SegmentCondition into null, which the
        /// typed overload rejects.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as SegmentCondition);
        }
        /// <summary>
        /// Compares kind only. Subclasses reach this through a non-virtual base call to check the
        /// kind before comparing fields. A subclass that kept the root's ConditionType would match
        /// every other such subclass here.
        /// </summary>
        public virtual bool Equals(SegmentCondition other)
        {
            return object.ReferenceEquals(this, other) || (!(other is null) && this.ConditionType.Equals(other.ConditionType));
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="source">Existing instance to use for copy operation</param>
        protected SegmentCondition(SegmentCondition source)
        {
        }

        /// <summary>
        /// The root has no fields, so both of its constructors leave nothing to initialize.
        /// </summary>
        protected SegmentCondition()
        {
        }

        /// <summary>
        /// Shared instance of the fieldless kind. Because MatchAllCondition carries no data, any
        /// other instance equals this one under == and Equals and hashes the same. Test for it with
        /// == rather than ReferenceEquals.
        /// </summary>
        public static readonly SegmentCondition NoOp = new SegmentCondition.MatchAllCondition();

        /// <summary>
        /// Kind with no fields. Its identity comes entirely from its ConditionType, so all of its
        /// instances are interchangeable for equality and hashing.
        /// </summary>
        public sealed class MatchAllCondition : SegmentCondition, IEquatable<SegmentCondition.MatchAllCondition>
        {
            /// <summary>
            /// Supplies the kind token that the root's Equals and GetHashCode compare.
            /// </summary>
            protected override Type ConditionType
                => typeof(SegmentCondition.MatchAllCondition);
        
            /// <summary>
            /// AppendDetails returns false for this kind. The text is therefore the name piece, the
            /// opening piece and '}' with no space between them.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder ___stringBuilder = new System.Text.StringBuilder();

                ___stringBuilder.Append(StringTable.CachedString865());
                ___stringBuilder.Append(StringTable.CachedText034());
                if (this.AppendDetails(___stringBuilder))
                {
                    ___stringBuilder.Append(' ');
                }
                ___stringBuilder.Append('}');
                return ___stringBuilder.ToString();
            }

            /// <summary>
            /// Writes nothing and returns false, like the root.
            /// </summary>
            protected override bool AppendDetails(System.Text.StringBuilder builder)
            {
                return base.AppendDetails(builder);
            }
            
            /// <summary>
            /// Chosen only when both operands are statically typed as MatchAllCondition. Root-typed
            /// operands use the root's operators, which give the same answer.
            /// </summary>
            public static bool operator !=(SegmentCondition.MatchAllCondition left, SegmentCondition.MatchAllCondition right)
            {
                return !(left == right);
            }
        
            public static bool operator ==(SegmentCondition.MatchAllCondition left, SegmentCondition.MatchAllCondition right)
            {
                return object.ReferenceEquals(left, right) || (left is not null && left.Equals(right));
            }
            
            /// <summary>
            /// Equal to the hash of its Type, and therefore the same value for every instance.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            
            /// <summary>
            /// Forwards to the typed overload. A null or any other kind becomes null and yields
            /// false.
            /// </summary>
            public override bool Equals(object obj)
            {
                return Equals(obj as SegmentCondition.MatchAllCondition);
            }
            /// <summary>
            /// Sealed so that a call through a root-typed reference is routed through
            /// Equals(object) to the typed overload. That overload's base call is non-virtual, so
            /// the route does not loop back here.
            /// </summary>
            public sealed override bool Equals(SegmentCondition other)
            {
                return this.Equals((object)other);
            }
            /// <summary>
            /// The explicit base call goes straight to the root's kind comparison. A virtual call
            /// would re-enter the sealed override and recurse forever.
            /// </summary>
            public bool Equals(SegmentCondition.MatchAllCondition other)
            {
                return object.ReferenceEquals(this, other) || (!(other is null) && base.Equals((SegmentCondition)other));
            }

            /// <summary>
            /// Create a copy of this instance
            /// </summary>
            /// <returns>Clone of this instance</returns>
            public override SegmentCondition Clone()
            {
                // Returns a new instance, not NoOp, but the two compare equal.
                return new SegmentCondition.MatchAllCondition(this);
            }
        
            /// <summary>
            /// Private, so Clone is the only way to get a copy through it.
            /// </summary>
            private MatchAllCondition(SegmentCondition.MatchAllCondition source) : base((SegmentCondition)source)
            {
            }
            
            /// <summary>
            /// Public, so code can create instances besides NoOp; they all compare equal.
            /// </summary>
            public MatchAllCondition()
            {
            }
        }

        /// <summary>
        /// Kind holding a single K value. Equality is the kind check plus
        /// EqualityComparer&lt;K&gt;.Default applied to that value.
        /// </summary>
        public sealed class ValueCondition : SegmentCondition, IEquatable<SegmentCondition.ValueCondition>
        {
            /// <summary>
            /// Hides the raw field from debugger variable windows.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private K value;

            /// <summary>
            /// Stores the argument unchanged.
            /// </summary>
            public ValueCondition(
                K value
            )
            {
                this.value = value;
            }

            protected override Type ConditionType
                => typeof(SegmentCondition.ValueCondition);

            /// <summary>
            /// Getter and setter are a method pair rather than a property. Value() reads the field
            /// and Value(x) writes it.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            public K Value()
            {
                return this.value;
            }
        
            /// <summary>
            /// The stored value feeds Equals and GetHashCode. Changing it while the instance is a
            /// key in a hash-based collection leaves the entry under its old hash.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            public void Value(K value)
            {
                this.value = value;
            }

            /// <summary>
            /// AppendDetails always returns true here, so the text always has a space before the
            /// closing '}'.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder ___stringBuilder = new System.Text.StringBuilder();

                ___stringBuilder.Append(StringTable.CachedString870());
                ___stringBuilder.Append(StringTable.CachedText034());
                if (this.AppendDetails(___stringBuilder))
                {
                    ___stringBuilder.Append(' ');
                }
                ___stringBuilder.Append('}');
                return ___stringBuilder.ToString();
            }

            /// <summary>
            /// The root's AppendDetails returns false, so the separator branch never runs at this
            /// level. The method writes a label piece and the value's text, then returns true.
            /// </summary>
            protected override bool AppendDetails(System.Text.StringBuilder builder)
            {
                if (base.AppendDetails(builder))
                {
                    builder.Append(StringTable.StringAt552());
                }
                builder.Append(StringTable.CachedString871());
                builder.Append(this.Value().ToString());
                return true;
            }
            
            public static bool operator !=(SegmentCondition.ValueCondition left, SegmentCondition.ValueCondition right)
            {
                return !(left == right);
            }
        
            public static bool operator ==(SegmentCondition.ValueCondition left, SegmentCondition.ValueCondition right)
            {
                return object.ReferenceEquals(left, right) || (left is not null && left.Equals(right));
            }
            
            /// <summary>
            /// Mixes the kind hash with the value hash as kindHash * -1521134295 + valueHash. In
            /// C#'s default unchecked context the product wraps on overflow instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode() * -1521134295 + EqualityComparer<K>.Default.GetHashCode(this.value);
            }
            
            public override bool Equals(object obj)
            {
                return Equals(obj as SegmentCondition.ValueCondition);
            }
            /// <summary>
            /// Routes root-typed calls to the typed overload so the value is compared, not just the
            /// kind.
            /// </summary>
            public sealed override bool Equals(SegmentCondition other)
            {
                return this.Equals((object)other);
            }
            /// <summary>
            /// Checks in order, stopping at the first miss: same reference, non-null, same kind,
            /// equal value.
            /// </summary>
            public bool Equals(SegmentCondition.ValueCondition other)
            {
                return object.ReferenceEquals(this, other) || (!(other is null) && base.Equals((SegmentCondition)other) && EqualityComparer<K>.Default.Equals(this.value, other.value));
            }

            /// <summary>
            /// Create a copy of this instance
            /// </summary>
            /// <returns>Clone of this instance</returns>
            public override SegmentCondition Clone()
            {
                // The new instance receives the same value by plain assignment. Clone is not
                // called on the held value.
                return new SegmentCondition.ValueCondition(this);
            }
        
            /// <summary>
            /// Copy constructor
            /// </summary>
            /// <param name="source">Existing instance to use for copy operation</param>
            private ValueCondition(SegmentCondition.ValueCondition source) : base((SegmentCondition)source)
            {
                // A single assignment; nothing beyond the field is duplicated.
                this.value = source.value;
            }
            
            /// <summary>
            /// Deconstructs this instance into its member values
            /// </summary>
            public void Deconstruct(
                out K value
            )
            {
                // Reads through the getter, so it returns the current value even after a setter
                // call.
                value = this.Value();
            }
        }

        /// <summary>
        /// Kind holding one PlacementCommand. Equality and hashing use
        /// EqualityComparer&lt;PlacementCommand&gt;.Default, and so follow whatever equality that
        /// type defines.
        /// </summary>
        public sealed class TargetCondition : SegmentCondition, IEquatable<SegmentCondition.TargetCondition>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private PlacementCommand target;

            public TargetCondition(
                PlacementCommand target
            )
            {
                // The reference or value is stored as given; null is accepted.
                this.target = target;
            }

            protected override Type ConditionType
                => typeof(SegmentCondition.TargetCondition);

            [System.Runtime.CompilerServices.SpecialName]
            public PlacementCommand Target()
            {
                return this.target;
            }
        
            /// <summary>
            /// Target feeds the hash, so reassigning it changes GetHashCode for this instance.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            public void Target(PlacementCommand value)
            {
                this.target = value;
            }

            /// <summary>
            /// The details are always present, so the text ends with a space and '}'.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder ___stringBuilder = new System.Text.StringBuilder();

                ___stringBuilder.Append(StringTable.CachedString872());
                ___stringBuilder.Append(StringTable.CachedText034());
                if (this.AppendDetails(___stringBuilder))
                {
                    ___stringBuilder.Append(' ');
                }
                ___stringBuilder.Append('}');
                return ___stringBuilder.ToString();
            }

            protected override bool AppendDetails(System.Text.StringBuilder builder)
            {
                if (base.AppendDetails(builder))
                {
                    builder.Append(StringTable.StringAt552());
                }
                builder.Append(StringTable.CachedString723());
                // The object overload of StringBuilder.Append appends nothing for null and
                // otherwise writes the object's ToString. A null target therefore leaves only the
                // label piece.
                builder.Append((object)this.Target());
                return true;
            }
            
            public static bool operator !=(SegmentCondition.TargetCondition left, SegmentCondition.TargetCondition right)
            {
                return !(left == right);
            }
        
            public static bool operator ==(SegmentCondition.TargetCondition left, SegmentCondition.TargetCondition right)
            {
                return object.ReferenceEquals(left, right) || (left is not null && left.Equals(right));
            }
            
            public override int GetHashCode()
            {
                // Same combine step as the other single-field kinds. When EqualityComparer.Default
                // hashes a null target, it contributes 0.
                return base.GetHashCode() * -1521134295 + EqualityComparer<PlacementCommand>.Default.GetHashCode(this.target);
            }
            
            public override bool Equals(object obj)
            {
                return Equals(obj as SegmentCondition.TargetCondition);
            }
            public sealed override bool Equals(SegmentCondition other)
            {
                // Sends root-typed comparisons on to the field comparison.
                return this.Equals((object)other);
            }
            public bool Equals(SegmentCondition.TargetCondition other)
            {
                // A TargetCondition and a FullCondition with the same target are never equal,
                // because their kinds differ.
                return object.ReferenceEquals(this, other) || (!(other is null) && base.Equals((SegmentCondition)other) && EqualityComparer<PlacementCommand>.Default.Equals(this.target, other.target));
            }

            /// <summary>
            /// Create a copy of this instance
            /// </summary>
            /// <returns>Clone of this instance</returns>
            public override SegmentCondition Clone()
            {
                // The clone holds the same target by assignment.
                return new SegmentCondition.TargetCondition(this);
            }
        
            /// <summary>
            /// Copy constructor
            /// </summary>
            /// <param name="source">Existing instance to use for copy operation</param>
            private TargetCondition(SegmentCondition.TargetCondition source) : base((SegmentCondition)source)
            {
                // A plain assignment; the command object is not duplicated here.
                this.target = source.target;
            }
            
            /// <summary>
            /// Deconstructs this instance into its member values
            /// </summary>
            public void Deconstruct(
                out PlacementCommand target
            )
            {
                // Lets callers unpack the target into a variable.
                target = this.Target();
            }
        }

        /// <summary>
        /// Kind holding one Guid. Two instances are equal when their kinds match and Guid equality
        /// holds for the two ids.
        /// </summary>
        public sealed class IdCondition : SegmentCondition, IEquatable<SegmentCondition.IdCondition>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.Guid id;

            public IdCondition(
                System.Guid id
            )
            {
                // Stores the id unchanged.
                this.id = id;
            }

            protected override Type ConditionType
                => typeof(SegmentCondition.IdCondition);

            [System.Runtime.CompilerServices.SpecialName]
            public System.Guid Id()
            {
                return this.id;
            }
        
            /// <summary>
            /// The id feeds GetHashCode, so changing it on an instance held in a hash set or used
            /// as a dictionary key leaves that entry under its old hash.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            public void Id(System.Guid value)
            {
                this.id = value;
            }

            /// <summary>
            /// The text always includes the id, followed by a space and '}'.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder ___stringBuilder = new System.Text.StringBuilder();

                ___stringBuilder.Append(StringTable.CachedString873());
                ___stringBuilder.Append(StringTable.CachedText034());
                if (this.AppendDetails(___stringBuilder))
                {
                    ___stringBuilder.Append(' ');
                }
                ___stringBuilder.Append('}');
                return ___stringBuilder.ToString();
            }

            protected override bool AppendDetails(System.Text.StringBuilder builder)
            {
                if (base.AppendDetails(builder))
                {
                    builder.Append(StringTable.StringAt552());
                }
                builder.Append(StringTable.CachedString874());
                // The parameterless Guid.ToString uses the hyphenated 32-hex-digit form.
                builder.Append(this.Id().ToString());
                return true;
            }
            
            public static bool operator !=(SegmentCondition.IdCondition left, SegmentCondition.IdCondition right)
            {
                return !(left == right);
            }
        
            public static bool operator ==(SegmentCondition.IdCondition left, SegmentCondition.IdCondition right)
            {
                return object.ReferenceEquals(left, right) || (left is not null && left.Equals(right));
            }
            
            public override int GetHashCode()
            {
                // Folds the Guid's hash onto the kind hash with the same multiplier used
                // throughout the file.
                return base.GetHashCode() * -1521134295 + EqualityComparer<System.Guid>.Default.GetHashCode(this.id);
            }
            
            public override bool Equals(object obj)
            {
                return Equals(obj as SegmentCondition.IdCondition);
            }
            public sealed override bool Equals(SegmentCondition other)
            {
                return this.Equals((object)other);
            }
            public bool Equals(SegmentCondition.IdCondition other)
            {
                // Same order of checks as the other kinds: reference, null, kind, then the single
                // field.
                return object.ReferenceEquals(this, other) || (!(other is null) && base.Equals((SegmentCondition)other) && EqualityComparer<System.Guid>.Default.Equals(this.id, other.id));
            }

            /// <summary>
            /// Create a copy of this instance
            /// </summary>
            /// <returns>Clone of this instance</returns>
            public override SegmentCondition Clone()
            {
                // Guid is a value type, so the clone holds an independent copy of the id.
                return new SegmentCondition.IdCondition(this);
            }
        
            /// <summary>
            /// Copy constructor
            /// </summary>
            /// <param name="source">Existing instance to use for copy operation</param>
            private IdCondition(SegmentCondition.IdCondition source) : base((SegmentCondition)source)
            {
                this.id = source.id;
            }
            
            /// <summary>
            /// Deconstructs this instance into its member values
            /// </summary>
            public void Deconstruct(
                out System.Guid id
            )
            {
                // Reads through the getter.
                id = this.Id();
            }
        }

        /// <summary>
        /// Kind holding a minimum and a maximum as doubles. No relation between them is enforced,
        /// and equality compares each bound with its own counterpart.
        /// </summary>
        public sealed class RangeCondition : SegmentCondition, IEquatable<SegmentCondition.RangeCondition>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.Double minimum;
            
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.Double maximum;

            public RangeCondition(
                System.Double minimum, System.Double maximum
            )
            {
                // Both bounds are stored as given. A minimum above the maximum, or NaN, is kept as
                // is.
                this.minimum = minimum;
                this.maximum = maximum;
            }

            protected override Type ConditionType
                => typeof(SegmentCondition.RangeCondition);

            [System.Runtime.CompilerServices.SpecialName]
            public System.Double Minimum()
            {
                return this.minimum;
            }
        
            /// <summary>
            /// The setters change one bound at a time. Between two calls the pair may be
            /// temporarily reversed, since no check runs.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            public void Minimum(System.Double value)
            {
                this.minimum = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public System.Double Maximum()
            {
                return this.maximum;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public void Maximum(System.Double value)
            {
                this.maximum = value;
            }

            /// <summary>
            /// Always writes both bounds, so the text ends with a space and '}'.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder ___stringBuilder = new System.Text.StringBuilder();

                ___stringBuilder.Append(StringTable.CachedString875());
                ___stringBuilder.Append(StringTable.CachedText034());
                if (this.AppendDetails(___stringBuilder))
                {
                    ___stringBuilder.Append(' ');
                }
                ___stringBuilder.Append('}');
                return ___stringBuilder.ToString();
            }

            protected override bool AppendDetails(System.Text.StringBuilder builder)
            {
                if (base.AppendDetails(builder))
                {
                    builder.Append(StringTable.StringAt552());
                }
                builder.Append(StringTable.CachedString876());
                // The parameterless double.ToString follows the current culture. In a culture that
                // uses a comma as the decimal separator, 2.5 prints as "2,5".
                builder.Append(this.Minimum().ToString());
                builder.Append(StringTable.CachedString877());
                builder.Append(this.Maximum().ToString());
                return true;
            }
            
            public static bool operator !=(SegmentCondition.RangeCondition left, SegmentCondition.RangeCondition right)
            {
                return !(left == right);
            }
        
            public static bool operator ==(SegmentCondition.RangeCondition left, SegmentCondition.RangeCondition right)
            {
                return object.ReferenceEquals(left, right) || (left is not null && left.Equals(right));
            }
            
            public override int GetHashCode()
            {
                // Two combine steps: (kindHash * M + hash(minimum)) * M + hash(maximum), with M =
                // -1521134295. The field hashes sit in different positions, so Range(1, 2) and
                // Range(2, 1) generally hash differently. Equals also tells them apart, because it
                // compares minimum with minimum.
                return (base.GetHashCode() * -1521134295 + EqualityComparer<System.Double>.Default.GetHashCode(this.minimum)) * -1521134295 + EqualityComparer<System.Double>.Default.GetHashCode(this.maximum);
            }
            
            public override bool Equals(object obj)
            {
                return Equals(obj as SegmentCondition.RangeCondition);
            }
            public sealed override bool Equals(SegmentCondition other)
            {
                return this.Equals((object)other);
            }
            public bool Equals(SegmentCondition.RangeCondition other)
            {
                // EqualityComparer<double>.Default uses double.Equals, under which NaN equals NaN.
                // A range with a NaN bound is therefore equal to its own clone.
                return object.ReferenceEquals(this, other) || (!(other is null) && base.Equals((SegmentCondition)other) && EqualityComparer<System.Double>.Default.Equals(this.minimum, other.minimum) && EqualityComparer<System.Double>.Default.Equals(this.maximum, other.maximum));
            }

            /// <summary>
            /// Create a copy of this instance
            /// </summary>
            /// <returns>Clone of this instance</returns>
            public override SegmentCondition Clone()
            {
                // The clone receives both bounds.
                return new SegmentCondition.RangeCondition(this);
            }
        
            /// <summary>
            /// Copy constructor
            /// </summary>
            /// <param name="source">Existing instance to use for copy operation</param>
            private RangeCondition(SegmentCondition.RangeCondition source) : base((SegmentCondition)source)
            {
                // Doubles are value types, so the clone's bounds are independent of the source's.
                this.minimum = source.minimum;
                this.maximum = source.maximum;
            }
            
            /// <summary>
            /// Deconstructs this instance into its member values
            /// </summary>
            public void Deconstruct(
                out System.Double minimum, out System.Double maximum
            )
            {
                // Supports tuple-style unpacking, for example var (lo, hi) = range, read through
                // the getters.
                minimum = this.Minimum();
                maximum = this.Maximum();
            }
        }

        /// <summary>
        /// Kind holding a name, a start color, a tag and an end color. Equality checks them in that
        /// order after the kind check.
        /// </summary>
        public sealed class ColorRangeCondition : SegmentCondition, IEquatable<SegmentCondition.ColorRangeCondition>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.String name;
            
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private SegmentColor startColor;
            
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.String tag;
            
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private SegmentColor endColor;

            public ColorRangeCondition(
                System.String name, SegmentColor startColor, System.String tag, SegmentColor endColor
            )
            {
                // All four values are stored as given; null strings are allowed.
                this.name = name;
                this.startColor = startColor;
                this.tag = tag;
                this.endColor = endColor;
            }

            protected override Type ConditionType
                => typeof(SegmentCondition.ColorRangeCondition);

            [System.Runtime.CompilerServices.SpecialName]
            public System.String Name()
            {
                return this.name;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public void Name(System.String value)
            {
                this.name = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public SegmentColor StartColor()
            {
                return this.startColor;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public void StartColor(SegmentColor value)
            {
                this.startColor = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public System.String Tag()
            {
                return this.tag;
            }
        
            /// <summary>
            /// The tag feeds Equals and GetHashCode like the other three fields. Changing it on an
            /// instance stored in a hash-based collection leaves the entry under its old hash.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            public void Tag(System.String value)
            {
                this.tag = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public SegmentColor EndColor()
            {
                return this.endColor;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public void EndColor(SegmentColor value)
            {
                this.endColor = value;
            }

            /// <summary>
            /// Always writes all four fields, so the text ends with a space and '}'.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder ___stringBuilder = new System.Text.StringBuilder();

                ___stringBuilder.Append(StringTable.CachedString878());
                ___stringBuilder.Append(StringTable.CachedText034());
                if (this.AppendDetails(___stringBuilder))
                {
                    ___stringBuilder.Append(' ');
                }
                ___stringBuilder.Append('}');
                return ___stringBuilder.ToString();
            }

            protected override bool AppendDetails(System.Text.StringBuilder builder)
            {
                if (base.AppendDetails(builder))
                {
                    builder.Append(StringTable.StringAt552());
                }
                builder.Append(StringTable.CachedString879());
                // A null name is written as nothing by StringBuilder.Append(string), leaving the
                // two label pieces next to each other.
                builder.Append(this.Name());
                builder.Append(StringTable.CachedString880());
                // The color text comes from SegmentColor's own ToString.
                builder.Append(this.StartColor().ToString());
                builder.Append(StringTable.CachedString881());
                builder.Append(this.Tag());
                builder.Append(StringTable.CachedString882());
                builder.Append(this.EndColor().ToString());
                return true;
            }
            
            public static bool operator !=(SegmentCondition.ColorRangeCondition left, SegmentCondition.ColorRangeCondition right)
            {
                return !(left == right);
            }
        
            public static bool operator ==(SegmentCondition.ColorRangeCondition left, SegmentCondition.ColorRangeCondition right)
            {
                return object.ReferenceEquals(left, right) || (left is not null && left.Equals(right));
            }
            
            public override int GetHashCode()
            {
                // Four combine steps, one per field in declaration order. The string comparer's
                // hash for a null name or tag is 0, so nulls never throw here.
                return (((base.GetHashCode() * -1521134295 + EqualityComparer<System.String>.Default.GetHashCode(this.name)) * -1521134295 + EqualityComparer<SegmentColor>.Default.GetHashCode(this.startColor)) * -1521134295 + EqualityComparer<System.String>.Default.GetHashCode(this.tag)) * -1521134295 + EqualityComparer<SegmentColor>.Default.GetHashCode(this.endColor);
            }
            
            public override bool Equals(object obj)
            {
                return Equals(obj as SegmentCondition.ColorRangeCondition);
            }
            public sealed override bool Equals(SegmentCondition other)
            {
                return this.Equals((object)other);
            }
            public bool Equals(SegmentCondition.ColorRangeCondition other)
            {
                // String fields use the default string comparer, which is ordinal and
                // case-sensitive. Names differing only in letter case are therefore unequal. Two
                // null names count as equal.
                return object.ReferenceEquals(this, other) || (!(other is null) && base.Equals((SegmentCondition)other) && EqualityComparer<System.String>.Default.Equals(this.name, other.name) && EqualityComparer<SegmentColor>.Default.Equals(this.startColor, other.startColor) && EqualityComparer<System.String>.Default.Equals(this.tag, other.tag) && EqualityComparer<SegmentColor>.Default.Equals(this.endColor, other.endColor));
            }

            /// <summary>
            /// Create a copy of this instance
            /// </summary>
            /// <returns>Clone of this instance</returns>
            public override SegmentCondition Clone()
            {
                // The clone receives all four fields by assignment.
                return new SegmentCondition.ColorRangeCondition(this);
            }
        
            /// <summary>
            /// Copy constructor
            /// </summary>
            /// <param name="source">Existing instance to use for copy operation</param>
            private ColorRangeCondition(SegmentCondition.ColorRangeCondition source) : base((SegmentCondition)source)
            {
                // Strings are immutable, so sharing the name and tag references with the source
                // cannot let one instance change the other's text.
                this.name = source.name;
                this.startColor = source.startColor;
                this.tag = source.tag;
                this.endColor = source.endColor;
            }
            
            /// <summary>
            /// Deconstructs this instance into its member values
            /// </summary>
            public void Deconstruct(
                out System.String name, out SegmentColor startColor, out System.String tag, out SegmentColor endColor
            )
            {
                // Reads each field through its getter, in parameter order.
                name = this.Name();
                startColor = this.StartColor();
                tag = this.Tag();
                endColor = this.EndColor();
            }
        }

        /// <summary>
        /// Kind holding six fields: a target, a threshold, a label, a color and two flags. Equality
        /// needs the kind and all six fields to match.
        /// </summary>
        public sealed class FullCondition : SegmentCondition, IEquatable<SegmentCondition.FullCondition>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private PlacementCommand target;
            
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.Double threshold;
            
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.String label;
            
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private SegmentColor color;
            
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.Boolean isNegated;
            
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private System.Boolean isInclusive;

            public FullCondition(
                PlacementCommand target, System.Double threshold, System.String label, SegmentColor color, System.Boolean isNegated, System.Boolean isInclusive
            )
            {
                // The six values are stored exactly as passed, with no validation.
                this.target = target;
                this.threshold = threshold;
                this.label = label;
                this.color = color;
                this.isNegated = isNegated;
                this.isInclusive = isInclusive;
            }

            protected override Type ConditionType
                => typeof(SegmentCondition.FullCondition);

            [System.Runtime.CompilerServices.SpecialName]
            public PlacementCommand Target()
            {
                return this.target;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public void Target(PlacementCommand value)
            {
                this.target = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public System.Double Threshold()
            {
                return this.threshold;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public void Threshold(System.Double value)
            {
                this.threshold = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public System.String Label()
            {
                return this.label;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public void Label(System.String value)
            {
                this.label = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public SegmentColor Color()
            {
                return this.color;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public void Color(SegmentColor value)
            {
                this.color = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public System.Boolean IsNegated()
            {
                return this.isNegated;
            }
        
            /// <summary>
            /// Flipping either flag changes the hash, so the instance no longer matches its old
            /// entry in a hash-based collection.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            public void IsNegated(System.Boolean value)
            {
                this.isNegated = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public System.Boolean IsInclusive()
            {
                return this.isInclusive;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public void IsInclusive(System.Boolean value)
            {
                this.isInclusive = value;
            }

            /// <summary>
            /// All six fields are always written, so the text ends with a space and '}'.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder ___stringBuilder = new System.Text.StringBuilder();

                ___stringBuilder.Append(StringTable.CachedString883());
                ___stringBuilder.Append(StringTable.CachedText034());
                if (this.AppendDetails(___stringBuilder))
                {
                    ___stringBuilder.Append(' ');
                }
                ___stringBuilder.Append('}');
                return ___stringBuilder.ToString();
            }

            protected override bool AppendDetails(System.Text.StringBuilder builder)
            {
                if (base.AppendDetails(builder))
                {
                    builder.Append(StringTable.StringAt552());
                }
                builder.Append(StringTable.CachedString884());
                // Uses Append(object), so a null target writes nothing instead of throwing.
                builder.Append((object)this.Target());
                builder.Append(StringTable.StringAt572());
                // Like the range bounds, the threshold is formatted with the current culture's
                // decimal separator.
                builder.Append(this.Threshold().ToString());
                builder.Append(StringTable.StringAt575());
                builder.Append(this.Label());
                builder.Append(StringTable.CachedString880());
                builder.Append(this.Color().ToString());
                builder.Append(StringTable.StringAt570());
                // bool.ToString writes "True" or "False", capitalized.
                builder.Append(this.IsNegated().ToString());
                builder.Append(StringTable.CachedString885());
                builder.Append(this.IsInclusive().ToString());
                return true;
            }
            
            public static bool operator !=(SegmentCondition.FullCondition left, SegmentCondition.FullCondition right)
            {
                return !(left == right);
            }
        
            public static bool operator ==(SegmentCondition.FullCondition left, SegmentCondition.FullCondition right)
            {
                return object.ReferenceEquals(left, right) || (left is not null && left.Equals(right));
            }
            
            public override int GetHashCode()
            {
                // Six combine steps in declaration order. The last step adds the hash of
                // isInclusive, which is 1 for true and 0 for false. Two instances differing only
                // in that flag therefore have hashes exactly one apart.
                return (((((base.GetHashCode() * -1521134295 + EqualityComparer<PlacementCommand>.Default.GetHashCode(this.target)) * -1521134295 + EqualityComparer<System.Double>.Default.GetHashCode(this.threshold)) * -1521134295 + EqualityComparer<System.String>.Default.GetHashCode(this.label)) * -1521134295 + EqualityComparer<SegmentColor>.Default.GetHashCode(this.color)) * -1521134295 + EqualityComparer<System.Boolean>.Default.GetHashCode(this.isNegated)) * -1521134295 + EqualityComparer<System.Boolean>.Default.GetHashCode(this.isInclusive);
            }
            
            public override bool Equals(object obj)
            {
                return Equals(obj as SegmentCondition.FullCondition);
            }
            public sealed override bool Equals(SegmentCondition other)
            {
                return this.Equals((object)other);
            }
            public bool Equals(SegmentCondition.FullCondition other)
            {
                // Evaluated left to right and stops at the first unequal field. The threshold uses
                // double.Equals, so a NaN threshold equals itself. The label comparison is ordinal
                // and case-sensitive.
                return object.ReferenceEquals(this, other) || (!(other is null) && base.Equals((SegmentCondition)other) && EqualityComparer<PlacementCommand>.Default.Equals(this.target, other.target) && EqualityComparer<System.Double>.Default.Equals(this.threshold, other.threshold) && EqualityComparer<System.String>.Default.Equals(this.label, other.label) && EqualityComparer<SegmentColor>.Default.Equals(this.color, other.color) && EqualityComparer<System.Boolean>.Default.Equals(this.isNegated, other.isNegated) && EqualityComparer<System.Boolean>.Default.Equals(this.isInclusive, other.isInclusive));
            }

            /// <summary>
            /// Create a copy of this instance
            /// </summary>
            /// <returns>Clone of this instance</returns>
            public override SegmentCondition Clone()
            {
                // The clone is a new FullCondition that equals the source until either one is
                // changed through a setter.
                return new SegmentCondition.FullCondition(this);
            }
        
            /// <summary>
            /// Copy constructor
            /// </summary>
            /// <param name="source">Existing instance to use for copy operation</param>
            private FullCondition(SegmentCondition.FullCondition source) : base((SegmentCondition)source)
            {
                // The target is assigned, not cloned, so a mutable command object ends up shared
                // between source and clone.
                this.target = source.target;
                this.threshold = source.threshold;
                this.label = source.label;
                this.color = source.color;
                this.isNegated = source.isNegated;
                this.isInclusive = source.isInclusive;
            }
            
            /// <summary>
            /// Deconstructs this instance into its member values
            /// </summary>
            public void Deconstruct(
                out PlacementCommand target, out System.Double threshold, out System.String label, out SegmentColor color, out System.Boolean isNegated, out System.Boolean isInclusive
            )
            {
                // Fills the six out parameters in declaration order through the getters, matching
                // the constructor's parameter order.
                target = this.Target();
                threshold = this.Threshold();
                label = this.Label();
                color = this.Color();
                isNegated = this.IsNegated();
                isInclusive = this.IsInclusive();
            }
        }
    }
}
