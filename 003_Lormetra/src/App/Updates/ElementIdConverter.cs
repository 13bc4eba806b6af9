using Autodesk.Revit.DB;


namespace App.Updates;

/// <summary>The <see cref="Element.Id" /> operations.</summary>
internal static class ElementIdConverter
{
    /// <summary>Returns a value of this element id.</summary>
    public static long ToLongValue(this ElementId id)
    {
        // Value is the 64-bit id.
        return id.Value;
    }


    /// <summary>Returns an element id for this value.</summary>
    public static ElementId ToElementId(this long value)
    {
        // Wraps the 64-bit value as an element id.
        return new ElementId(value);
    }
}
