/*
 * Checks Form1's OCR paths on inputs the tests make themselves. These are black words drawn on a
 * white bitmap and saved as PNG or TIFF, and a hand-built PDF with one page of Helvetica text per
 * string. Two of the methods are non-public and are reached by reflection. LoopTests reuses
 * SaveWords for its TIFF revision.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace Daphne_OCR.Tests
{
    public class OcrTests
    {
        [Fact]
        public void ExtractTextFromImageFileReadsThePrintedWords()
        {
            string path = SaveWords("PAID IN FULL", ImageFormat.Png);

            Assert.Equal("PAID IN FULL", CallForm1("ExtractTextFromImageFile", path));
        }

        [Fact]
        public void ExtractTextFromMultiPageTiffMarksThePageBeforeItsWords()
        {
            string path = SaveWords("SHIPPING ORDER", ImageFormat.Tiff);

            Assert.Equal("------>> Page  1 <<--------\n\n\n\nSHIPPING ORDER", CallForm1("ExtractTextFromMultiPageTiff", path));
        }

        [Fact]
        public void ExtractTextFromMultiPagePdfReadsEveryPage()
        {
            string path = Path.GetTempFileName() + ".pdf";
            WritePdf(path, "FIRST PAGE", "SECOND PAGE");

            string text = Form1.ExtractTextFromMultiPagePdf(path);

            // A space follows each page's text and a newline ends each page.
            Assert.Equal("FIRST PAGE \nSECOND PAGE \n", text);
        }

        private static string CallForm1(string method, string path)
        {
            // GetMethod gives null when no non-public static method has that name, so a renamed
            // method fails here with a NullReferenceException.
            return (string)typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { path });
        }

        // An image file of the given format with the words printed on white.
        internal static string SaveWords(string words, ImageFormat format)
        {
            // The extension is the format's name in lower case, so Png gives .png and Tiff gives
            // .tiff. The empty temp file itself is left in place.
            string path = Path.GetTempFileName() + "." + format.ToString().ToLowerInvariant();
            using (Bitmap bitmap = new Bitmap(900, 200))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (Font font = new Font(FontFamily.GenericSansSerif, 40))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawString(words, font, Brushes.Black, 40, 60);
                }
                bitmap.Save(path, format);
            }
            return path;
        }

        // A PDF of one page for each text, set in the standard font Helvetica.
        private static void WritePdf(string path, params string[] pageTexts)
        {
            int pages = pageTexts.Length;
            StringBuilder kids = new StringBuilder();
            // Objects are numbered by their index plus one: the catalog is 1, the pages object 2
            // and the font 3. Page i then gets page object 4+2i and content object 5+2i. Two pages
            // make seven objects, with kids 4 and 6.
            string[] objects = new string[3 + 2 * pages];
            objects[0] = "<< /Type /Catalog /Pages 2 0 R >>";
            objects[2] = "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>";
            for (int i = 0; i < pages; i++)
            {
                // The text goes into a PDF literal string unescaped, so it must hold no
                // parentheses or backslashes.
                string content = "BT /F1 36 Tf 72 700 Td (" + pageTexts[i] + ") Tj ET";
                objects[3 + 2 * i] = "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>";
                objects[4 + 2 * i] = "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream";
                kids.Append(4 + 2 * i).Append(" 0 R ");
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + pages + " >>";
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            StringBuilder xref = new StringBuilder("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                // Each xref entry is the object's offset, taken as pdf.Length before the object is
                // added. That length counts bytes only because the file is written as ASCII.
                xref.Append(pdf.Length.ToString("D10")).Append(" 00000 n \n");
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int start = pdf.Length;
            pdf.Append(xref).Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + start + "\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        }
    }
}
