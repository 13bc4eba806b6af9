/*
 * Holds six values in private fields: a Guid, a numeric id, an instance flag, a category id list,
 * a name and a group type id, each read and written through a property or a Get/Set pair with no
 * checks.
 */
using System;
using System.Collections.Generic;

namespace App.Updates
{
    /// <summary>
    /// Fully mutable with no locking, so every field can change after construction and concurrent
    /// writers are not coordinated.
    /// </summary>
    internal sealed class BindingSnapshot
    {
        public Guid Guid {
            get {
                return this.guid;
            }
            set {
                this.guid = value;
            }
        }

        public long Id {
            get {
                return this.id;
            }
            set {
                this.id = value;
            }
        }

        public bool IsInstance {
            get {
                return this.isInstance;
            }
            set {
                this.isInstance = value;
            }
        }

        /// <summary>
        /// CategoryIds stays null until set. The setter keeps the caller's list reference without
        /// copying it, so later changes to that list show through here.
        /// </summary>
        public IReadOnlyList<long> CategoryIds {
            get {
                return this.categoryIds;
            }
            set {
                this.categoryIds = value;
            }
        }

        public string GetName() {
            return this.name;
        }

        public void SetName(string value) {
            this.name = value;
        }

        /// <summary>
        /// Name and group type id use method pairs rather than properties; both return null until
        /// their setters run.
        /// </summary>
        public string GetGroupTypeId() {
            return this.groupTypeId;
        }

        public void SetGroupTypeId(string value) {
            this.groupTypeId = value;
        }

        /// <summary>
        /// Value-type fields start at their defaults (zero, false) until set, so an unset id reads
        /// the same as an explicit zero.
        /// </summary>
        private Guid guid;
        private long id;
        private bool isInstance;
        private IReadOnlyList<long> categoryIds;
        private string name;
        private string groupTypeId;
    }
}
