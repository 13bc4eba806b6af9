/*
 * Builds a MigraDoc document from a ChangeReport and renders it as a PDF into the caller's stream.
 * Export calls CreateDocument, which first applies styles through DefineStyles. It then sets up
 * one landscape A4 section with a header and a page-numbered footer, and adds a title, a
 * four-column meta table filled by AddMetaRow, and a five-column change table with one row per
 * report row. All labels come from IPluginStrings, and every timestamp uses the one DateFormat.
 */
using System.IO;

using Lormetra.WhatsChanged.Core.Interfaces;
using Lormetra.WhatsChanged.Core.Localization;
using Lormetra.WhatsChanged.Core.Models;

using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;

namespace Lormetra.WhatsChanged.Reporting
{
    /// <summary>
    /// Schreibt einen <see cref="ChangeReport"/> in eine mit MigraDoc produzierte
    /// A4-Landscape-PDF: Titel, Meta-Tabelle und Kopfzeilen-wiederholende
    /// Datentabelle mit Seitenzahlfuß.
    /// </summary>
    public sealed class PdfChangeReportExporter : IChangeReportExporter
    {
        /// <summary>
        /// Day.month.year with 24-hour time, used for every timestamp in the meta table.
        /// </summary>
        private const string DateFormat = "dd.MM.yyyy HH:mm";

        public void Export(ChangeReport report, Stream output, IPluginStrings strings)
        {
            Document document = CreateDocument(report, strings);

            // The document must be assigned before RenderDocument, because rendering lays out
            // exactly this object.
            var renderer = new PdfDocumentRenderer(true)
            {
                Document = document
            };

            // PdfDocument only holds the laid-out pages after this call, so it has to run before
            // Save.
            renderer.RenderDocument();
            // The false argument leaves the output stream open, so the caller keeps ownership of
            // it.
            renderer.PdfDocument.Save(output, false);
        }

        private static Document CreateDocument(ChangeReport report, IPluginStrings strings)
        {
            var document = new Document();
            // The PDF metadata title carries the project name, so files from different projects
            // can be told apart in a viewer.
            document.Info.Title = "Lormetra — " + strings.ReportSheetName + " (" + report.ProjectName + ")";
            document.Info.Author = "Lormetra.WhatsChanged";

            // Styles are set up before any content is added, so the paragraphs below and the
            // ReportTitle reference pick up these fonts.
            DefineStyles(document);

            Section section = document.AddSection();
            section.PageSetup.Orientation = Orientation.Landscape;
            section.PageSetup.PageFormat = PageFormat.A4;
            // The four 1.5 cm margins leave 29.7 − 3 = 26.7 cm of usable width on landscape A4.
            // Both tables fill it exactly: 4.5+8.5+4.5+9.2 = 26.7 and 5.0+3.5+4.5+6.2+7.5 = 26.7,
            // so any column width change has to be balanced elsewhere.
            section.PageSetup.TopMargin = Unit.FromCentimeter(1.5);
            section.PageSetup.BottomMargin = Unit.FromCentimeter(1.5);
            section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
            section.PageSetup.RightMargin = Unit.FromCentimeter(1.5);

            // The primary header and footer repeat on every page of the section.
            Paragraph header = section.Headers.Primary.AddParagraph();
            header.AddText("Lormetra.WhatsChanged — " + strings.ReportSheetName + ": " + report.ProjectName);
            header.Format.Font.Size = 8;
            header.Format.Font.Color = Colors.Gray;
            header.Format.Alignment = ParagraphAlignment.Right;

            Paragraph footer = section.Footers.Primary.AddParagraph();
            footer.Format.Font.Size = 8;
            footer.Format.Font.Color = Colors.Gray;
            footer.AddText("Lormetra.WhatsChanged | ");
            // The page and page-count fields are resolved at render time, giving text such as
            // "Lormetra.WhatsChanged | 2 / 5".
            footer.AddPageField();
            footer.AddText(" / ");
            footer.AddNumPagesField();
            footer.Format.Alignment = ParagraphAlignment.Center;

            Paragraph title = section.AddParagraph();
            title.AddFormattedText(strings.ReportSheetName, "ReportTitle");
            title.Format.SpaceAfter = Unit.FromPoint(6);

            Table metaTable = section.AddTable();
            metaTable.Style = "MetaTable";
            metaTable.Borders.Color = new MigraDocCore.DocumentObjectModel.Color(226, 232, 240);
            metaTable.Borders.Width = 0.5;
            metaTable.AddColumn(Unit.FromCentimeter(4.5));
            metaTable.AddColumn(Unit.FromCentimeter(8.5));
            metaTable.AddColumn(Unit.FromCentimeter(4.5));
            metaTable.AddColumn(Unit.FromCentimeter(9.2));

            AddMetaRow(metaTable, strings.ReportProject, report.ProjectName,
                       strings.ReportGenerated, report.GeneratedAt.ToString(DateFormat));
            AddMetaRow(metaTable, strings.ReportChangesDetected, report.ChangesDetectedAt.ToString(DateFormat),
                       strings.ReportScanScope, report.ScanScope);
            // BaselineAcceptedAt is nullable; when no baseline exists, the localized not-available
            // text fills the cell. ExportedRowsFormat combines the exported and total counts into
            // one value.
            AddMetaRow(metaTable, strings.ReportBaselineAccepted,
                       report.BaselineAcceptedAt?.ToString(DateFormat) ?? strings.ReportNotAvailable,
                       strings.ReportExportedRows, strings.ReportExportedRowsFormat(report.ExportedCount, report.TotalCount));

            // An empty paragraph with 10 pt spacing only serves as a gap between the two tables.
            section.AddParagraph().Format.SpaceAfter = Unit.FromPoint(10);

            Table table = section.AddTable();
            table.Style = "ChangesTable";
            table.Borders.Color = new MigraDocCore.DocumentObjectModel.Color(226, 232, 240);
            table.Borders.Width = 0.5;
            table.AddColumn(Unit.FromCentimeter(5.0));
            table.AddColumn(Unit.FromCentimeter(3.5));
            table.AddColumn(Unit.FromCentimeter(4.5));
            table.AddColumn(Unit.FromCentimeter(6.2));
            table.AddColumn(Unit.FromCentimeter(7.5));

            Row headerRow = table.AddRow();
            // HeadingFormat makes MigraDoc repeat this row at the top of every page the table
            // continues on.
            headerRow.HeadingFormat = true;
            headerRow.Shading.Color = new MigraDocCore.DocumentObjectModel.Color(242, 244, 247);
            headerRow.Format.Font.Bold = true;
            headerRow.Format.Font.Size = 8.5;
            headerRow.Cells[0].AddParagraph(strings.ColumnDocument);
            headerRow.Cells[1].AddParagraph(strings.ColumnChange);
            headerRow.Cells[2].AddParagraph(strings.ColumnCategory);
            headerRow.Cells[3].AddParagraph(strings.ColumnElement);
            headerRow.Cells[4].AddParagraph(strings.ColumnDetails);
            // The bound 5 matches the five columns and the Cells indexes, so adding a column means
            // changing both loops and the cell assignments.
            for (int column = 0; column < 5; column++)
            {
                headerRow.Cells[column].Format.Alignment = ParagraphAlignment.Left;
                headerRow.Cells[column].VerticalAlignment = VerticalAlignment.Center;
            }

            // Starts false, so the first data row stays unshaded, the second gets the light fill,
            // and so on (zebra striping).
            var alternate = false;
            // When Rows is empty, the table ends up with only its heading row.
            foreach (ChangeReportRow row in report.Rows)
            {
                Row tableRow = table.AddRow();
                tableRow.Format.Font.Size = 8;

                if (alternate)
                {
                    tableRow.Shading.Color = new MigraDocCore.DocumentObjectModel.Color(248, 250, 252);
                }

                tableRow.Cells[0].AddParagraph(row.Document);
                tableRow.Cells[1].AddParagraph(row.ChangeType);
                tableRow.Cells[2].AddParagraph(row.Category);
                tableRow.Cells[3].AddParagraph(row.Element);
                tableRow.Cells[4].AddParagraph(row.Details);

                for (int column = 0; column < 5; column++)
                {
                    tableRow.Cells[column].VerticalAlignment = VerticalAlignment.Top;
                }

                alternate = !alternate;
            }

            return document;
        }

        /// <summary>
        /// Fills one meta-table row as two label/value pairs in cells 0–3, with each label bold on
        /// a light fill. The table must therefore have at least four columns.
        /// </summary>
        private static void AddMetaRow(
            Table table,
            string label1,
            string val1,
            string label2,
            string val2)
        {
            Row row = table.AddRow();
            row.Format.Font.Size = 8;
            row.Cells[0].AddParagraph(label1).Format.Font.Bold = true;
            row.Cells[0].Shading.Color = new MigraDocCore.DocumentObjectModel.Color(248, 250, 252);
            row.Cells[1].AddParagraph(val1);
            row.Cells[2].AddParagraph(label2).Format.Font.Bold = true;
            row.Cells[2].Shading.Color = new MigraDocCore.DocumentObjectModel.Color(248, 250, 252);
            row.Cells[3].AddParagraph(val2);
        }

        private static void DefineStyles(Document document)
        {
            Style normal = document.Styles["Normal"];
            // If the Normal style is not found, the default fonts stay and only ReportTitle is
            // customized.
            if (normal != null)
            {
                normal.Font.Name = "Arial";
                normal.Font.Size = 8.5;
                normal.Font.Color = new MigraDocCore.DocumentObjectModel.Color(30, 41, 59);
            }

            // ReportTitle derives from Normal, so it keeps Arial and overrides only size, weight
            // and color.
            Style title = document.Styles.AddStyle("ReportTitle", "Normal");
            title.Font.Size = 14;
            title.Font.Bold = true;
            title.Font.Color = new MigraDocCore.DocumentObjectModel.Color(15, 23, 42);
        }
    }
}
