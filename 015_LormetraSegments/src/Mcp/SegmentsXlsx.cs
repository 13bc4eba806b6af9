using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.FaceCorners;
using Autodesk.Revit.DB;
using ClosedXML.Excel;
using Lormetra.Segments.Core.Abstractions;
using Lormetra.Segments.Core.Export;
using Serilog;

namespace Lormetra.Segments.Mcp;

/// <summary>
/// The workbook of the segment schedules: one sheet per schedule, named after it, holding the
/// schedule's table as <see cref="ScheduleTableReader"/> reads it — its header, body and summary
/// sections one under the other, numbers as numbers in the cell's format, merged areas merged, row
/// heights and column widths in Excel's units — and, in the image column, each row's segment type
/// image (found by the row's mark) where its file exists.
/// </summary>
internal static class SegmentsXlsx
{
    public static XLWorkbook Build(
        Document document,
        IReadOnlyList<(string GroupName, ViewSchedule Schedule)> schedules,
        ISegmentDefinitionRepository definitions,
        ILogger logger,
        ISegmentRepository segments)
    {
        var imagesByMark = definitions.GetAll()
            .GroupBy(d => d.Mark ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().ImagePath, StringComparer.OrdinalIgnoreCase);
        var workbook = new XLWorkbook();
        foreach ((string groupName, ViewSchedule schedule) in schedules)
        {
            ScheduleData data = ScheduleTableReader.BuildScheduleData(document, schedule);
            IXLWorksheet sheet = workbook.Worksheets.Add(SheetName(workbook, groupName));
            int firstRow = 1;
            foreach (ScheduleSection section in data.GetSections())
            {
                for (int row = 0; row < section.RowCount; row++)
                {
                    sheet.Row(firstRow + row).Height = ScheduleExcelUnitConversion.ToExcelRowHeightPoints(section.RowHeights[row]);
                    for (int column = 0; column < section.ColumnCount; column++)
                    {
                        SetCell(sheet.Cell(firstRow + row, column + 1), section.Cells[row, column]);
                    }
                }

                for (int column = 0; column < section.ColumnCount; column++)
                {
                    IXLColumn sheetColumn = sheet.Column(column + 1);
                    sheetColumn.Width = Math.Max(firstRow == 1 ? 0 : sheetColumn.Width, ScheduleExcelUnitConversion.ToExcelColumnWidthChars(section.ColumnWidths[column]));
                }

                foreach (MergedCellRange merged in section.MergedCells)
                {
                    sheet.Range(firstRow + merged.Top, merged.Left + 1, firstRow + merged.Bottom, merged.Right + 1).Merge();
                }

                if (section.Kind == ScheduleSectionKind.Body)
                {
                    AddImages(sheet, section, data, firstRow, imagesByMark);
                }

                firstRow += section.RowCount;
            }

            logger.Information("Segments export: schedule {Schedule} with {Rows} row(s)", schedule.Name, firstRow - 1);
        }

        return workbook;
    }

    private static void SetCell(IXLCell cell, TextNoteOptions text)
    {
        if (text.NumericValue is double number)
        {
            cell.Value = number;
            if (!string.IsNullOrEmpty(text.NumberFormat))
            {
                cell.Style.NumberFormat.Format = text.NumberFormat;
            }
        }
        else
        {
            cell.Value = text.Text;
        }
    }

    /// <summary>Puts the segment type's image, sized to the cell, over each body row's image cell.</summary>
    private static void AddImages(IXLWorksheet sheet, ScheduleSection section, ScheduleData data, int firstRow, IReadOnlyDictionary<string, string> imagesByMark)
    {
        int markIndex = data.GetMarkIndex(), imageIndex = data.GetImageIndex();
        if (markIndex < 0 || imageIndex < 0 || markIndex >= section.ColumnCount || imageIndex >= section.ColumnCount)
        {
            return;
        }

        for (int row = 0; row < section.RowCount; row++)
        {
            if (imagesByMark.TryGetValue(section.Cells[row, markIndex].Text, out string path) && File.Exists(path))
            {
                IXLCell cell = sheet.Cell(firstRow + row, imageIndex + 1);
                sheet.AddPicture(path).MoveTo(cell).WithSize(
                    ScheduleExcelUnitConversion.ExcelColumnWidthCharsToPixels(sheet.Column(imageIndex + 1).Width),
                    ScheduleExcelUnitConversion.PointsToPixels(sheet.Row(firstRow + row).Height));
            }
        }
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
