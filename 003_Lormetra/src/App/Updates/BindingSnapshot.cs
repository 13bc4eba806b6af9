using System;
using System.Collections.Generic;

namespace App.Updates
{
    /// <summary>
    /// Mutable holder with no validation. Every setter accepts any value, including null for the
    /// strings and the list.
    /// </summary>
    internal sealed class BindingSnapshot
    {
        public Guid Id {
            get {
                return this.id;
            }
            set {
                this.id = value;
            }
        }

        public long Sequence {
            get {
                return this.sequence;
            }
            set {
                this.sequence = value;
            }
        }

        public bool IsActive {
            get {
                return this.isActive;
            }
            set {
                this.isActive = value;
            }
        }

        /// <summary>
        /// Values stays null until set. The setter keeps the caller's list reference without
        /// copying it, so later changes to that list show through here.
        /// </summary>
        public IReadOnlyList<long> Values {
            get {
                return this.values;
            }
            set {
                this.values = value;
            }
        }

        public string Title {
            get {
                return this.title;
            }
            set {
                this.title = value;
            }
        }

        public string Description {
            get {
                return this.description;
            }
            set {
                this.description = value;
            }
        }

        private Guid id;
        private long sequence;
        private bool isActive;
        private IReadOnlyList<long> values;
        private string title;
        private string description;
    }
}
