/*
 * Reads a Revit schedule view into a plain snapshot for export. The header, body and summary
 * sections are read in that order, and each one that is present, shown and non-empty contributes
 * its cells, column widths, row heights and merged ranges. Each cell carries its text, its style
 * and, in body and summary sections, an optional parsed number with an Excel number format. All
 * stored indices are rebased to start at zero. The zero-based positions of the mark, image, length
 * and RalColor fields among the non-hidden fields go into ScheduleData, with -1 when a field is
 * not found.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Lormetra.Segments.Core.Export;
using Resources;

namespace App.FaceCorners
{
    internal static class ScheduleTableReader
    {
        public static ScheduleData BuildScheduleData(Document document, ViewSchedule schedule)
        {
            // Stale data is refreshed before GetTableData so the snapshot reflects the current
            // model rather than the last regeneration.
            if (schedule.IsDataOutOfDate())
                schedule.RefreshData();
            TableData tableData = schedule.GetTableData();
            List<ScheduleSection> sections = new List<ScheduleSection>();
            Units units = document.GetUnits();
            // Sections are appended in header, body, summary order, but skipped sections leave no
            // gap, so list position does not identify a section; consumers must use its kind.
            AddSection(sections, schedule, tableData, units, SectionType.Header, ScheduleSectionKind.Header);
            AddSection(sections, schedule, tableData, units, SectionType.Body, ScheduleSectionKind.Body);
            AddSection(sections, schedule, tableData, units, SectionType.Summary, ScheduleSectionKind.Summary);
            ScheduleDefinition definition = schedule.Definition;
            // Each index counts only non-hidden fields, so it is -1 both when the parameter is
            // absent and when its field is hidden.
            int markIndex = GetVisibleFieldIndex(definition, document, SegmentParameters.MarkParameterGuid);
            int imageIndex = GetVisibleFieldIndex(definition, document, SegmentParameters.ImageParameterGuid);
            int lengthIndex = GetVisibleFieldIndex(definition, document, SegmentParameters.LengthParameterGuid);
            int ralColorIndex = GetVisibleFieldIndex(definition, document, SegmentParameters.RalColorParameterGuid);
            return new ScheduleData(sections, markIndex, imageIndex, lengthIndex, ralColorIndex);
        }

        /// <summary>
        /// A missing section (reported by Revit as ArgumentException), a hidden one, or one with no
        /// rows or columns adds nothing to the list.
        /// </summary>
        private static void AddSection(List<ScheduleSection> sections, ViewSchedule schedule, TableData tableData, Units units, SectionType sectionType, ScheduleSectionKind kind)
        {
            TableSectionData sectionData;
            try
            {
                sectionData = tableData.GetSectionData(sectionType);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                return;
            }
            if (sectionData == null || sectionData.HideSection)
                return;
            if (sectionData.NumberOfRows <= 0 || sectionData.NumberOfColumns <= 0)
                return;
            // If a refresh fails, the error is swallowed and the section is still read, possibly
            // with stale values.
            try
            {
                if (sectionData.NeedsRefresh)
                    sectionData.RefreshData();
            }
            catch (Exception)
            {
            }
            sections.Add(ReadSection(schedule, sectionData, units, sectionType, kind));
        }

        /// <summary>
        /// Revit row and column numbers need not start at zero, so every stored index is offset by
        /// the first number; for example, rows 2..5 give rowCount 4, and row 2 lands at index 0.
        /// </summary>
        private static ScheduleSection ReadSection(ViewSchedule schedule, TableSectionData sectionData, Units units, SectionType sectionType, ScheduleSectionKind kind)
        {
            int firstRow = sectionData.FirstRowNumber;
            int lastRow = sectionData.LastRowNumber;
            int firstColumn = sectionData.FirstColumnNumber;
            int lastColumn = sectionData.LastColumnNumber;
            int rowCount = lastRow - firstRow + 1;
            int columnCount = lastColumn - firstColumn + 1;
            // This returns an empty section rather than null, so callers get one entry for every
            // section that AddSection accepted.
            if (rowCount <= 0 || columnCount <= 0)
                return new ScheduleSection(kind, 0, 0, new TextNoteOptions[0, 0], Array.Empty<double>(), Array.Empty<double>(), Array.Empty<MergedCellRange>());
            // Header cells are never parsed as numbers; they keep only their text.
            bool parseNumbers = kind == ScheduleSectionKind.Body || kind == ScheduleSectionKind.Summary;
            TextNoteOptions[,] cells = new TextNoteOptions[rowCount, columnCount];
            for (int row = firstRow; row <= lastRow; row++)
            {
                int rowIndex = row - firstRow;
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    int columnIndex = column - firstColumn;
                    cells[rowIndex, columnIndex] = ReadCell(schedule, sectionData, units, sectionType, row, column, parseNumbers);
                }
            }
            // Widths and heights are stored in Revit's own units, one per column or row, in the
            // same zero-based order as the cell array.
            List<double> columnWidths = new List<double>(columnCount);
            for (int column = firstColumn; column <= lastColumn; column++)
                columnWidths.Add(sectionData.GetColumnWidth(column));
            List<double> rowHeights = new List<double>(rowCount);
            for (int row = firstRow; row <= lastRow; row++)
                rowHeights.Add(sectionData.GetRowHeight(row));
            List<MergedCellRange> mergedCells = ReadMergedCells(sectionData, firstRow, lastRow, firstColumn, lastColumn);
            return new ScheduleSection(kind, rowCount, columnCount, cells, columnWidths, rowHeights, mergedCells);
        }

        /// <summary>
        /// Text comes from the schedule's GetCellText first, with the section's GetCellText as a
        /// fallback and an empty string as a last resort, so text is never null.
        /// </summary>
        private static TextNoteOptions ReadCell(ViewSchedule schedule, TableSectionData sectionData, Units units, SectionType sectionType, int row, int column, bool parseNumbers)
        {
            string text;
            try
            {
                // The ?? operator turns a null result into an empty string so the number parser
                // and TextNoteOptions never see null.
                text = schedule.GetCellText(sectionType, row, column) ?? string.Empty;
            }
            catch
            {
                try { text = sectionData.GetCellText(row, column) ?? string.Empty; }
                catch { text = string.Empty; }
            }

            double? numericValue = null;
            string numberFormat = null;
            if (parseNumbers)
                ParseCellNumber(sectionData, units, row, column, text, out numericValue, out numberFormat);

            try
            {
                // If reading the style throws, the catch below still keeps the text and parsed
                // number, using defaults: no font, size 0, left and middle alignment, no colors,
                // no borders.
                TableCellStyle style = sectionData.GetTableCellStyle(row, column);
                Color backgroundColor = null, textColor = null;
                // A color that is null or not valid is stored as null, meaning unset, instead of a
                // meaningless value.
                try { Color background = style.BackgroundColor; if (background != null && background.IsValid) backgroundColor = background; }
                catch (Exception) { }
                try { Color foreground = style.TextColor; if (foreground != null && foreground.IsValid) textColor = foreground; }
                catch (Exception) { }
                // A border counts as present whenever its line style id differs from the invalid
                // element id.
                bool hasTopBorder = !ElementId.InvalidElementId.Equals(style.BorderTopLineStyle);
                bool hasBottomBorder = !ElementId.InvalidElementId.Equals(style.BorderBottomLineStyle);
                bool hasLeftBorder = !ElementId.InvalidElementId.Equals(style.BorderLeftLineStyle);
                bool hasRightBorder = !ElementId.InvalidElementId.Equals(style.BorderRightLineStyle);
                return new TextNoteOptions(text, style.FontName, ScheduleExcelUnitConversion.ToFontSizePoints(style.TextSize), style.IsFontBold, style.IsFontItalic, style.IsFontUnderline, style.FontHorizontalAlignment, style.FontVerticalAlignment, backgroundColor, textColor, hasTopBorder, hasBottomBorder, hasLeftBorder, hasRightBorder, numericValue, numberFormat);
            }
            catch (Exception)
            {
                return new TextNoteOptions(text, null, 0d, false, false, false, HorizontalAlignmentStyle.Left, VerticalAlignmentStyle.Middle, null, null, false, false, false, false, numericValue, numberFormat);
            }
        }

        /// <summary>
        /// The unit-aware parse is tried first, and a plain number parse is the fallback. A plain
        /// whole number such as 12 gets a zero-decimal format, because 12 % 1 is 0. A value such as
        /// 12.5 leaves 0.5 and gets the cached default format.
        /// </summary>
        private static void ParseCellNumber(TableSectionData sectionData, Units units, int row, int column, string text, out double? value, out string excelNumberFormat)
        {
            value = null;
            excelNumberFormat = null;
            if (string.IsNullOrWhiteSpace(text))
                return;
            double unitValue;
            string unitFormat;
            if (TryParseWithUnits(sectionData, units, row, column, text, out unitValue, out unitFormat))
            {
                value = unitValue;
                excelNumberFormat = unitFormat;
                return;
            }
            double plainValue;
            if (ScheduleExcelNumericValue.TryParsePlainNumber(text, out plainValue))
            {
                value = plainValue;
                excelNumberFormat = Math.Abs(plainValue % 1d) < 1e-9 ? ScheduleExcelNumericValue.FormatFromDecimalPlaces(0) : StringTable.CachedText312();
            }
        }

        /// <summary>
        /// Parsing needs the cell's spec. The text is parsed with the document units into Revit
        /// internal units, then converted back to the unit in the document's format options, so the
        /// number matches the unit shown in the schedule.
        /// </summary>
        private static bool TryParseWithUnits(TableSectionData sectionData, Units units, int row, int column, string text, out double value, out string numberFormat)
        {
            value = 0d;
            numberFormat = StringTable.CachedText312();
            ForgeTypeId spec;
            try
            {
                spec = sectionData.GetCellSpec(row, column);
            }
            catch (Exception)
            {
                return false;
            }
            // A null spec or one with an empty TypeId means the cell has no unit type, so the
            // plain-number fallback is used instead.
            if (spec == null || string.IsNullOrEmpty(spec.TypeId))
                return false;
            try
            {
                double internalValue;
                if (!UnitFormatUtils.TryParse(units, spec, text.Trim(), out internalValue))
                    return false;
                FormatOptions formatOptions = units.GetFormatOptions(spec);
                ForgeTypeId unitTypeId = formatOptions.GetUnitTypeId();
                value = UnitUtils.ConvertFromInternalUnits(internalValue, unitTypeId);
                numberFormat = ScheduleExcelNumericValue.FormatFromDecimalPlaces(DecimalPlaces(formatOptions.Accuracy));
                // NaN or infinite results count as failures, so the caller falls back to plain
                // parsing with the value it finds there.
                return !(double.IsNaN(value) || double.IsInfinity(value));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The method counts how many times accuracy must be multiplied by 10 to reach about 1,
        /// capped at 10. For 0.01, the value goes 0.01 → 0.1 → 1.0, giving 2 places; 0.5 gives 1.
        /// An accuracy of 1 or more, or of zero or less, gives 0.
        /// </summary>
        private static int DecimalPlaces(double accuracy)
        {
            if (accuracy <= 0 || accuracy >= 1)
                return 0;
            int places = 0;
            // The threshold sits just below 1 so that floating-point products such as
            // 0.9999999999999999 stop the loop instead of adding an extra place.
            for (double scaled = accuracy; scaled < 0.999999999999 && places < 10; scaled *= 10, places++) { }
            return places;
        }

        /// <summary>
        /// Every cell inside a merge reports the same merged range, so ranges are deduplicated by
        /// their rebased bounds; a 2x2 merge seen from its four cells yields one entry.
        /// </summary>
        private static List<MergedCellRange> ReadMergedCells(TableSectionData sectionData, int firstRow, int lastRow, int firstColumn, int lastColumn)
        {
            int rowCount = lastRow - firstRow + 1, columnCount = lastColumn - firstColumn + 1;
            HashSet<(int, int, int, int)> seen = new HashSet<(int, int, int, int)>();
            List<MergedCellRange> ranges = new List<MergedCellRange>();
            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    TableMergedCell mergedCell;
                    try { mergedCell = sectionData.GetMergedCell(row, column); }
                    catch (Exception) { continue; }
                    if (mergedCell != null)
                    {
                        int top = mergedCell.Top - firstRow, bottom = mergedCell.Bottom - firstRow, left = mergedCell.Left - firstColumn, right = mergedCell.Right - firstColumn;
                        // A one-cell range is not a real merge and is skipped.
                        if (top == bottom && left == right)
                        {
                            continue;
                        }
                        // Ranges that reach outside this section's rebased bounds, or that are
                        // inverted, are dropped so consumers can index the cell array without
                        // checks.
                        if (top < 0 || left < 0 || bottom >= rowCount || right >= columnCount || bottom < top || right < left)
                        {
                            continue;
                        }
                        (int, int, int, int) key = (top, bottom, left, right);
                        if (seen.Add(key))
                            ranges.Add(new MergedCellRange(top, bottom, left, right));
                    }
                }
            }
            return ranges;
        }

        /// <summary>
        /// The method counts the non-hidden fields before the match. With fields A, hidden B and C,
        /// field C yields 1. A hidden matching field is never reached and yields -1.
        /// </summary>
        private static int GetVisibleFieldIndex(ScheduleDefinition definition, Document document, Guid parameterGuid)
        {
            ScheduleField field = ViewScheduleFinder.FindField(document, definition, parameterGuid);
            if (field == null)
                return -1;
            int visibleIndex = 0;
            for (int index = 0; index < definition.GetFieldCount(); index++)
            {
                ScheduleField current = definition.GetField(index);
                if (current.IsHidden) continue;
                if (current.FieldId == field.FieldId)
                    return visibleIndex;
                visibleIndex++;
            }
            return -1;
        }
    }

    /// <summary>
    /// Immutable result of BuildScheduleData. When the length and RalColor indices are not passed,
    /// they default to -1.
    /// </summary>
    internal sealed class ScheduleData
    {
        private readonly IReadOnlyList<ScheduleSection> sections;
        private readonly int markIndex;
        private readonly int imageIndex;
        private readonly int lengthIndex;
        private readonly int ralColorIndex;

        public ScheduleData(IReadOnlyList<ScheduleSection> sections, int markIndex, int imageIndex, int lengthIndex = -1, int ralColorIndex = -1)
        {
            this.sections = sections;
            this.markIndex = markIndex;
            this.imageIndex = imageIndex;
            this.lengthIndex = lengthIndex;
            this.ralColorIndex = ralColorIndex;
        }

        public IReadOnlyList<ScheduleSection> GetSections()
        {
            return sections;
        }

        public int GetMarkIndex()
        {
            return markIndex;
        }

        public int GetImageIndex()
        {
            return imageIndex;
        }

        public int GetLengthIndex()
        {
            return lengthIndex;
        }

        public int GetRalColorIndex()
        {
            return ralColorIndex;
        }
    }
}
