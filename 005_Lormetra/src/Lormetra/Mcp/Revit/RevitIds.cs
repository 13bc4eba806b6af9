using System;
using Autodesk.Revit.DB;
using Lormetra.Mcp.Protocol;

namespace Lormetra.Mcp.Revit
{
    /// <summary>
    /// Converts Revit's <see cref="ElementId"/> to the plain <c>long</c> the wire protocol uses.
    /// </summary>
    /// <remarks>
    /// Ids are read through <c>IntegerValue</c>, so they stay within the 32-bit range.
    /// </remarks>
    public static class RevitIds
    {
        /// <summary>The element id as a 64 bit value.</summary>
        public static long ToLong(ElementId id)
        {
            // Accepts a valid id only. ElementId.InvalidElementId comes through as its integer
            // value, not as null.
            if (id == null) throw new ArgumentNullException("id");
            return id.IntegerValue;
        }

        /// <summary>
        /// Builds an <see cref="ElementId"/> from a wire value, rejecting ids outside the
        /// 32-bit range of the Revit versions this add-in still supports.
        /// </summary>
        public static ElementId ToElementId(long value)
        {
            // Values that would not survive the cast to int are rejected as bad parameters.
            // Without the check, 2147483648 would wrap to a negative id that names a different
            // element.
            if (value < Int32.MinValue || value > Int32.MaxValue)
                throw new McpInvalidParamsException(string.Format(
                    "Element id {0} is out of range for this Revit version.", value));
            return new ElementId((int)value);
        }
    }
}
