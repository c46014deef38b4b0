/*
 * Checks Form1's static Office readers on small documents built in temp files with the Open XML
 * SDK: a two-slide presentation, a workbook of shared strings, a number and a formula, and a .docx
 * that is no zip package. Each document is closed before Form1 reads it. The expected strings fix
 * Form1's separators exactly.
 */
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using Drawing = DocumentFormat.OpenXml.Drawing;
using Presentation = DocumentFormat.OpenXml.Presentation;

namespace Daphne_OCR.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void ReadTextFromPptxGivesEachSlidesText()
        {
            string path = Path.GetTempFileName() + ".pptx";
            using (PresentationDocument doc = PresentationDocument.Create(path, PresentationDocumentType.Presentation))
            {
                PresentationPart presentationPart = doc.AddPresentationPart();
                presentationPart.Presentation = new Presentation.Presentation();
                // The presentation gets no slide list, so the two slides exist only as parts, in
                // the order they were added.
                foreach (string words in new[] { "Quarterly results", "Next steps" })
                {
                    presentationPart.AddNewPart<SlidePart>().Slide = new Presentation.Slide(new Presentation.CommonSlideData(new Presentation.ShapeTree(
                        new Presentation.Shape(new Presentation.TextBody(new Drawing.Paragraph(new Drawing.Run(new Drawing.Text(words))))))));
                }
            }

            // A newline follows each slide's text, including the last one.
            Assert.Equal("Quarterly results\nNext steps\n", Form1.ReadTextFromPptx(path));
        }

        [Fact]
        public void ReadTextFromDocxThrowsForAFileThatIsNoPackage()
        {
            string path = Path.GetTempFileName() + ".docx";
            File.WriteAllText(path, "not a zip package");

            // Assert.Throws wants exactly System.Exception, so a derived type such as IOException
            // would fail this test.
            Assert.StartsWith("Error reading the Word file: ", Assert.Throws<System.Exception>(() => Form1.ReadTextFromDocx(path)).Message);
        }

        [Fact]
        public void ReadTextFromXlsxGivesSharedStringsNumbersAndFormulaValuesRowByRow()
        {
            string path = Path.GetTempFileName() + ".xlsx";
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = doc.AddWorkbookPart();
                // The shared strings get indexes 0, 1 and 2 in this order, and SharedCell's values
                // point at them.
                workbookPart.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable(
                    new SharedStringItem(new Text("Name")), new SharedStringItem(new Text("Amount")), new SharedStringItem(new Text("Alice")));
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                worksheetPart.Worksheet = new Worksheet(new SheetData(
                    new Row(SharedCell(0), SharedCell(1)),
                    new Row(SharedCell(2), new Cell(new CellValue("42")) { DataType = CellValues.Number }),
                    new Row(new Cell(new CellFormula("B2+1"), new CellValue("43")) { DataType = CellValues.Number })));
                workbookPart.Workbook = new Workbook(new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" }));
            }

            // Row 1 gives Name and Amount from indexes 0 and 1. Row 2 gives Alice from index 2 and
            // 42 as written. Row 3 gives the formula's stored 43, not its text. A space follows
            // every cell and a newline ends every row.
            Assert.Equal("Name Amount \nAlice 42 \n43 \n", Form1.ReadTextFromXlsx(path));
        }

        /// <summary>
        /// A SharedString cell holds an index into the shared string table, not the text.
        /// </summary>
        private static Cell SharedCell(int index)
        {
            return new Cell(new CellValue(index.ToString())) { DataType = CellValues.SharedString };
        }
    }
}
