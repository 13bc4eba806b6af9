/*
 * Holds either nothing or one Measurement built from a segment profile and an amount. HasValue
 * tells which case holds, and Value yields null in the empty case.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Model
{
    public sealed class Optional
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool hasValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Measurement value;

        /// <summary>
        /// One shared instance backs every Empty() call, so all empty results are the same object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Optional empty = new Optional(false, null);

        public static Optional Empty()
        {
            return empty;
        }

        public static Optional Create(SegmentProfile profile, double amount)
        {
            return new Optional(hasValue: true, new Measurement(profile, amount));
        }

        private Optional(bool hasValue, Measurement value)
        {
            this.hasValue = hasValue;
            this.value = value;
        }

        public bool HasValue()
        {
            return hasValue;
        }

        /// <summary>
        /// Value does not check hasValue, so on the empty instance it returns null.
        /// </summary>
        public Measurement Value
        {
            get
            {
                return value;
            }
        }
    }
}
