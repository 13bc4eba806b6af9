using System;
using System.Globalization;
using Autodesk.Revit.DB.ExtensibleStorage;
using Lormetra.Segments.Domain.ValueObjects;

namespace Lormetra.Segments.Storage;

/// <summary>
/// Extensible-storage schemas under which the segment types, the placed segments and the
/// segment-to-plate links are kept in the document, and the text form of their composite values.
/// </summary>
internal static class SegmentStorageSchemas
{
    public static readonly Guid DefinitionSchemaGuid = new("5d1c7a40-3b2e-4f61-9c0a-2e7a1b9d4c01");
    public static readonly Guid SegmentSchemaGuid = new("5d1c7a40-3b2e-4f61-9c0a-2e7a1b9d4c02");
    public static readonly Guid PlateLinkSchemaGuid = new("5d1c7a40-3b2e-4f61-9c0a-2e7a1b9d4c03");

    public static Schema Definition => Schema.Lookup(DefinitionSchemaGuid) ?? Build(DefinitionSchemaGuid, "LormetraSegmentDefinition",
        "Id", "Mark", "Description", "Dimensions", "Color", "Transparency", "ImagePath", "UnfoldedWidth",
        "ScheduleGroup", "RalCode", "ConstructionColor", "LengthInheritanceMode");

    public static Schema Segment => Schema.Lookup(SegmentSchemaGuid) ?? Build(SegmentSchemaGuid, "LormetraSegment",
        "Id", "DefinitionId", "StartPoint", "Direction", "Normal", "Length", "IsWidthMirrored", "Overlap",
        "SideOffset", "CreatedAtUtc", "RalCode", "ConstructionColor", "ImagePath");

    public static Schema PlateLink => Schema.Lookup(PlateLinkSchemaGuid) ?? Build(PlateLinkSchemaGuid, "LormetraSegmentPlate", "SegmentId");

    private static Schema Build(Guid guid, string name, params string[] fields)
    {
        var builder = new SchemaBuilder(guid).SetSchemaName(name)
            .SetReadAccessLevel(AccessLevel.Public).SetWriteAccessLevel(AccessLevel.Vendor).SetVendorId("Lormetra");
        foreach (var field in fields) builder.AddSimpleField(field, typeof(string));
        return builder.Finish();
    }

    public static string Text(double value) => value.ToString("R", CultureInfo.InvariantCulture);
    public static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);
    public static string Text(params double[] values) => string.Join(";", Array.ConvertAll(values, Text));
    public static double[] Numbers(string text) => Array.ConvertAll(text.Split(';'), Number);
    public static string Text(SegmentColor color) => $"{color.R};{color.G};{color.B}";
    public static string Text(SegmentColor? color) => color is { } c ? Text(c) : string.Empty;

    public static SegmentColor? Color(string text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        var parts = text.Split(';');
        return new SegmentColor(byte.Parse(parts[0]), byte.Parse(parts[1]), byte.Parse(parts[2]));
    }

    public static string NullIfEmpty(string text) => string.IsNullOrEmpty(text) ? null : text;
}
