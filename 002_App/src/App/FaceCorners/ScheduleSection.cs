using System.Collections.Generic;

namespace App.FaceCorners
{
    /// <summary>
    /// The part of a schedule's table a section was read from.
    /// </summary>
    internal enum ScheduleSectionKind
    {
        Header,
        Body,
        Summary,
    }

    /// <summary>
    /// One section of a schedule's table as <see cref="ScheduleTableReader"/> reads it: its cells by
    /// zero-based row and column, the column widths and row heights in feet, and its merged areas.
    /// </summary>
    internal sealed class ScheduleSection
    {
        public ScheduleSection(ScheduleSectionKind kind, int rowCount, int columnCount, TextNoteOptions[,] cells, IReadOnlyList<double> columnWidths, IReadOnlyList<double> rowHeights, IReadOnlyList<MergedCellRange> mergedCells)
        {
            Kind = kind;
            RowCount = rowCount;
            ColumnCount = columnCount;
            Cells = cells;
            ColumnWidths = columnWidths;
            RowHeights = rowHeights;
            MergedCells = mergedCells;
        }

        public ScheduleSectionKind Kind { get; }

        public int RowCount { get; }

        public int ColumnCount { get; }

        public TextNoteOptions[,] Cells { get; }

        public IReadOnlyList<double> ColumnWidths { get; }

        public IReadOnlyList<double> RowHeights { get; }

        public IReadOnlyList<MergedCellRange> MergedCells { get; }
    }

    /// <summary>
    /// A merged area of a section, by zero-based rows and columns relative to the section, bounds
    /// included.
    /// </summary>
    internal sealed class MergedCellRange
    {
        public MergedCellRange(int top, int bottom, int left, int right)
        {
            Top = top;
            Bottom = bottom;
            Left = left;
            Right = right;
        }

        public int Top { get; }

        public int Bottom { get; }

        public int Left { get; }

        public int Right { get; }
    }
}
