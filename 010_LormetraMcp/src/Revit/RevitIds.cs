using System;
using Autodesk.Revit.DB;

namespace Lormetra.Mcp.Revit
{
    // The one place that touches the Revit 2024+ ElementId.Value API.
    public static class RevitIds
    {
        /// <summary>
        /// Throws on null; ElementId.Value is a 64-bit id.
        /// </summary>
        public static long ToLong(this ElementId id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            return id.Value;
        }
        public static ElementId ToElementId(long value) { return new ElementId(value); }
    }
}
