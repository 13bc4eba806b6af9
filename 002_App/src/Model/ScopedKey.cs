/*
 * Holds an immutable pair of GUIDs plus a boolean flag, and rejects Guid.Empty for either id when
 * the key is built. WithFlag returns a new key with the same ids and the flag set, leaving the
 * original unchanged.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Model
{
    public sealed class ScopedKey
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Guid firstId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Guid secondId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool flag;

        /// <summary>
        /// The flag defaults to false. The first id is checked before the second, so when both are
        /// empty the first-id exception is the one thrown.
        /// </summary>
        public ScopedKey(Guid firstId, Guid secondId, bool flag = false)
        {
            bool firstIsEmpty = firstId == Guid.Empty;
            if (firstIsEmpty)
            {
                throw new ArgumentException(Resources.StringTable.eR(), Resources.StringTable.er());
            }

            bool secondIsEmpty = secondId == Guid.Empty;
            if (secondIsEmpty)
            {
                throw new ArgumentException(Resources.StringTable.gH(), Resources.StringTable.gh());
            }

            this.firstId = firstId;
            this.secondId = secondId;
            this.flag = flag;
        }

        public Guid GetFirstId()
        {
            return firstId;
        }

        public Guid GetSecondId()
        {
            return secondId;
        }

        public bool GetFlag()
        {
            return flag;
        }

        /// <summary>
        /// This goes back through the constructor, so the id checks run again and pass, since the
        /// stored ids were already validated. Calling it on a key that is already flagged still
        /// yields a new instance.
        /// </summary>
        public ScopedKey WithFlag()
        {
            return new ScopedKey(GetFirstId(), GetSecondId(), flag: true);
        }
    }
}
