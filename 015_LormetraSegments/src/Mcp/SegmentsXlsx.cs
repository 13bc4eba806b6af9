using System;
using System.Collections.Generic;
using System.Linq;
using App.FaceCorners;
using Autodesk.Revit.DB;
using ClosedXML.Excel;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.Export;
using Lormetra.Segments.Storage;
using Serilog;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// The workbook of the segment schedules: one sheet per schedule, named after it, with one row per
/// type, length and RAL code of the plates the schedule shows (its group's included plates), in the
/// document's length unit, and a total row.
/// </summary>
internal static class SegmentsXlsx
{
    private static readonly Guid[] Columns =
    {
        SegmentParameters.MarkParameterGuid, SegmentParameters.DescriptionParameterGuid, SegmentParameters.LengthParameterGuid,
        SegmentParameters.WidthParameterGuid, SegmentParameters.ThicknessParameterGuid, SegmentParameters.UnfoldedWidthParameterGuid,
        SegmentParameters.RalColorParameterGuid,
    };

    public static XLWorkbook Build(
        Document document,
        IReadOnlyList<(string GroupName, ViewSchedule Schedule)> schedules,
        ISegmentDefinitionRepository definitions,
        ILogger logger,
        ISegmentRepository segments)
    {
        var context = Host.GetService<Func<Document, Lormetra.Segments.Infrastructure.DocumentContext>>().Invoke(document);
        LookupTables tables = ParameterReader.Build(document, context.GetPlateIndex(), Host.GetService<ElementLinker>(),
            segments, definitions, Host.GetService<SegmentWriter>());
        ForgeTypeId lengthUnit = document.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
        string numberFormat = ScheduleExcelNumericValue.FormatFromDecimalPlaces(lengthUnit == UnitTypeId.Millimeters ? 0 : 2);

        var workbook = new XLWorkbook();
        foreach ((string groupName, ViewSchedule schedule) in schedules)
        {
            ViewScheduleFinder.TryGetScheduleGroup(document, schedule, out string group);
            group ??= CreateScheduleCommandGroup(schedule.Name);
            IReadOnlyList<ScheduleGroupCatalogEntry> entries = tables.ClassesByKey().TryGetValue(group, out var found)
                ? found.OrderBy(e => e.Definition.Mark, StringComparer.OrdinalIgnoreCase).ThenBy(e => e.LengthFeet).ToList()
                : Array.Empty<ScheduleGroupCatalogEntry>();

            IXLWorksheet sheet = workbook.Worksheets.Add(SheetName(workbook, groupName));
            for (int c = 0; c < Columns.Length; c++)
            {
                sheet.Cell(1, c + 1).Value = SegmentParameters.GetParameterName(Columns[c]);
            }

            sheet.Cell(1, Columns.Length + 1).Value = "Count";
            sheet.Row(1).Style.Font.Bold = true;
            int row = 2;
            foreach (ScheduleGroupCatalogEntry entry in entries)
            {
                var definition = entry.Definition;
                sheet.Cell(row, 1).Value = definition.Mark;
                sheet.Cell(row, 2).Value = definition.Description ?? string.Empty;
                SetLength(sheet.Cell(row, 3), entry.LengthFeet ?? definition.Dimensions.Length, lengthUnit, numberFormat);
                SetLength(sheet.Cell(row, 4), definition.Dimensions.Width, lengthUnit, numberFormat);
                SetLength(sheet.Cell(row, 5), definition.Dimensions.Thickness, lengthUnit, numberFormat);
                sheet.Cell(row, 6).Value = definition.UnfoldedWidth ?? string.Empty;
                sheet.Cell(row, 7).Value = entry.RalCode ?? definition.RalCode;
                sheet.Cell(row, 8).Value = entry.IncludedInstanceCount;
                row++;
            }

            sheet.Cell(row, 1).Value = "Total";
            sheet.Cell(row, 8).Value = entries.Sum(e => e.IncludedInstanceCount);
            sheet.Row(row).Style.Font.Bold = true;
            sheet.Columns().AdjustToContents();
            logger.Information("Segments export: schedule {Schedule} with {Rows} row(s)", schedule.Name, entries.Count);
        }

        return workbook;
    }

    private static string CreateScheduleCommandGroup(string scheduleName)
    {
        Commands.CreateScheduleCommand.TryResolveScheduleGroup(scheduleName, out string group);
        return group;
    }

    private static void SetLength(IXLCell cell, double feet, ForgeTypeId unit, string numberFormat)
    {
        cell.Value = UnitUtils.ConvertFromInternalUnits(feet, unit);
        cell.Style.NumberFormat.Format = numberFormat;
    }

    /// <summary>Sheet names are at most 31 characters, without : \ / ? * [ ], and unique in the workbook.</summary>
    private static string SheetName(XLWorkbook workbook, string name)
    {
        string clean = new string(name.Select(ch => ":\\/?*[]".Contains(ch) ? '_' : ch).ToArray());
        clean = clean.Length == 0 ? "Schedule" : clean.Length > 31 ? clean.Substring(0, 31) : clean;
        string candidate = clean;
        for (int i = 2; workbook.Worksheets.Contains(candidate); i++)
        {
            string suffix = "_" + i;
            candidate = (clean.Length + suffix.Length > 31 ? clean.Substring(0, 31 - suffix.Length) : clean) + suffix;
        }

        return candidate;
    }
}
