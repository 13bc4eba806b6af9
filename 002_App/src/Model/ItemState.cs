/*
 * Holds a mutable value that pairs an ItemTarget with active and enabled flags, each with its own
 * getter and setter. Equality, hashing, ToString and Deconstruct all work over these three fields
 * in the same order. Two states are equal only when the target matches under its default comparer
 * and both flags match.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Resources;

namespace Model
{
    /// <summary>
    /// Being a struct, a copy is made on every assignment, so a setter called on a copy leaves the
    /// original unchanged; default(ItemState) has a default target and both flags false.
    /// </summary>
    public struct ItemState : IEquatable<ItemState>
    {
        private ItemTarget _target;
        private bool _isActive;
        private bool _isEnabled;

        /// <summary>
        /// isEnabled defaults to false, so new ItemState(t, true) is active but not enabled.
        /// </summary>
        public ItemState(ItemTarget target, bool isActive, bool isEnabled = false)
        {
            _target = target;
            _isActive = isActive;
            _isEnabled = isEnabled;
        }

        public ItemTarget GetTarget()
        {
            return _target;
        }

        public void SetTarget(ItemTarget value)
        {
            _target = value;
        }

        public bool IsActive()
        {
            return _isActive;
        }

        public void SetIsActive(bool value)
        {
            _isActive = value;
        }

        public bool IsEnabled()
        {
            return _isEnabled;
        }

        public void SetIsEnabled(bool value)
        {
            _isEnabled = value;
        }

        /// <summary>
        /// Writes two StringTable texts, the three labelled fields, a space and a closing brace;
        /// the space is always present because PrintMembers always returns true.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(StringTable.StringAt703());
            builder.Append(StringTable.CachedText034());
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append(StringTable.StringAt704());
            builder.Append(GetTarget().ToString());
            builder.Append(StringTable.StringAt705());
            builder.Append(IsActive().ToString());
            builder.Append(StringTable.StringAt706());
            builder.Append(IsEnabled().ToString());
            return true;
        }

        public static bool operator !=(ItemState left, ItemState right)
        {
            return !(left == right);
        }

        public static bool operator ==(ItemState left, ItemState right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Calculated as (targetHash * -1521134295 + activeHash) * -1521134295 + enabledHash, where
        /// a bool hashes to 1 for true and 0 for false; for example, a target hash of 0 with active
        /// true and enabled false gives -1521134295, while active false and enabled true gives 1.
        /// </summary>
        public override int GetHashCode()
        {
            return (EqualityComparer<ItemTarget>.Default.GetHashCode(_target) * -1521134295
                + EqualityComparer<bool>.Default.GetHashCode(_isActive)) * -1521134295
                + EqualityComparer<bool>.Default.GetHashCode(_isEnabled);
        }

        /// <summary>
        /// Returns false for null or a boxed value of any other type.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ItemState && Equals((ItemState)obj);
        }

        public bool Equals(ItemState other)
        {
            return EqualityComparer<ItemTarget>.Default.Equals(_target, other._target)
                && EqualityComparer<bool>.Default.Equals(_isActive, other._isActive)
                && EqualityComparer<bool>.Default.Equals(_isEnabled, other._isEnabled);
        }

        /// <summary>
        /// Outputs follow constructor order: target, isActive, isEnabled.
        /// </summary>
        public void Deconstruct(out ItemTarget target, out bool isActive, out bool isEnabled)
        {
            target = GetTarget();
            isActive = IsActive();
            isEnabled = IsEnabled();
        }
    }
}
