using Autodesk.Revit.DB;
using System;

namespace App.Updates;

/// <summary>
/// Helpers for <see cref="ForgeTypeId" /> values of parameter definitions.
/// </summary>
internal static class ForgeTypeIdHelper
{
    /// <summary>Returns the parameter group id (<see cref="ForgeTypeId.TypeId" />) for this parameter definition.</summary>
    public static string? GetGroupTypeIdString(this Definition? definition)
    {
        if (definition is null)
            return null;

        try
        {
            // Null or empty group ids both come back as null, so callers test for one value only.
            var forge = definition.GetGroupTypeId();
            if (forge is null)
                return null;

            var typeId = forge.TypeId;
            return string.IsNullOrEmpty(typeId) ? null : typeId;
        }
        catch (Exception ex)
        {
            // Failures are reported and then turned into null, so callers never see the exception.
            ErrorReporter.Report(ex); // rare - but fail visibly, not silently
            return null;
        }
    }


    /// <summary>Creates a <see cref="ForgeTypeId" /> from its string id, or <c>null</c> if unknown/invalid.</summary>
    public static ForgeTypeId? ToForgeTypeId(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        try
        {
            // The string is not checked against known ids; only a constructor failure gives null.
            return new ForgeTypeId(value);
        }
        catch (Exception ex)
        {
            ErrorReporter.Report(ex); // rare - but fail visibly, not silently
            return null;
        }
    }
}
