/*
 * Derives a string key for an open Revit document by passing its path, title and hash code to a
 * shared key builder.
 */
using Autodesk.Revit.DB;
using Resources;
using System;

namespace App.Updates;

public static class DocumentKey
{
    public static string ComputeKey(Document document)
    {
        if (document == null)
        {
            throw new ArgumentNullException(StringTable.CachedText023());
        }

        return Lormetra.Segments.Core.DocumentKey.Build(document.PathName, document.Title, document.GetHashCode());
    }
}
