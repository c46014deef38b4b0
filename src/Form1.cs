/*
 * Runs an endless polling loop that takes document revisions from a folder-sync web service, pulls
 * text out of each one and sends the text back. Pressing the start button begins the loop. On each
 * pass the loop asks the service for revision IDs waiting for OCR and writes each revision's bytes
 * to one reused file in a temp folder under the startup path. It then picks an extractor by file
 * extension and shows the result in the text box. The text box carries the result between steps:
 * the upload reads its contents, so whatever the chosen branch wrote there is what gets stored.
 * Image, TIFF and PDF pages go to Google Cloud Vision, Office Open XML files are read with the
 * OpenXML SDK, and .msg mail goes through Outlook COM automation.
 */
using System;
using System.IO;
using Google.Cloud.Vision.V1;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using System.Text;
using Application = System.Windows.Forms.Application;
using System.Drawing;
using Image = Google.Cloud.Vision.V1.Image;
using System.Drawing.Imaging;
using PdfiumViewer;
using Microsoft.Win32;
using System.Data;
using System.Threading.Tasks;

namespace Daphne_OCR
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            // Builds the text box and button and hooks the button's Click to buttonStart_Click,
            // which is the only way the processing loop starts.
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {

        }

        private void textBoxOCR_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns the whole body text of a .docx, or an empty string when the document has no
        /// body.
        /// </summary>
        public static string ReadTextFromDocx(string filePath)
        {
            string text = "";

            // Open the Word document
            try
            {
                // Opened read-only (false), so the temporary copy is never modified.
                using (WordprocessingDocument doc = WordprocessingDocument.Open(filePath, false))
                {
                    // Get the main document part
                    Body body = doc.MainDocumentPart.Document.Body;

                    // Retrieve text from all paragraphs
                    if (body != null)
                    {
                        // InnerText joins the text of every descendant with no separators, so
                        // paragraph breaks are lost and adjacent paragraphs run together in the
                        // result.
                        text = body.InnerText;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Wraps any failure in a new exception whose message names the file type; the
                // button loop shows only this message, and the original error is kept as the inner
                // exception.
                throw new System.Exception("Error reading the Word file: " + ex.Message, ex);
            }
            return text;
        }
        /// <summary>
        /// Collects the text of every slide, one slide per line, in the order the SlideParts
        /// collection yields them.
        /// </summary>
        public static string ReadTextFromPptx(string filePath)
        {
            string text = "";
            try
            {
                // Opened read-only (false); a missing presentation part yields an empty string
                // rather than an error.
                using (PresentationDocument doc = PresentationDocument.Open(filePath, false))
                {
                    PresentationPart presentationPart = doc.PresentationPart;
                    if (presentationPart != null)
                    {
                        foreach (var slidePart in presentationPart.SlideParts)
                        {
                            // Within a slide, InnerText concatenates all text runs without
                            // separators; only the slide boundary adds a newline.
                            text += slidePart.Slide.InnerText + "\n";
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Error reading the Powerpoint file: " + ex.Message, ex);
            }
            return text;
        }
        /// <summary>
        /// Flattens every worksheet into text with one line per stored row and each cell value
        /// followed by a space.
        /// </summary>
        public static string ReadTextFromXlsx(string filePath)
        {
            string text = "";
            try
            {
                using (SpreadsheetDocument doc = SpreadsheetDocument.Open(filePath, false))
                {
                    WorkbookPart workbookPart = doc.WorkbookPart;
                    if (workbookPart != null)
                    {
                        // Walks sheets in workbook order and resolves each sheet's relationship ID
                        // to its worksheet part; entries that are not worksheets (for example
                        // chart sheets) are skipped by the as-cast.
                        foreach (Sheet sheet in workbookPart.Workbook.Sheets)
                        {
                            WorksheetPart worksheetPart = workbookPart.GetPartById(sheet.Id) as WorksheetPart;
                            if (worksheetPart != null)
                            {
                                SheetData sheetData = worksheetPart.Worksheet.Elements<SheetData>().FirstOrDefault();
                                if (sheetData != null)
                                {
                                    foreach (DocumentFormat.OpenXml.Spreadsheet.Row row in sheetData.Elements<DocumentFormat.OpenXml.Spreadsheet.Row>())
                                    {
                                        foreach (Cell cell in row.Elements<Cell>())
                                        {
                                            // A shared-string cell stores an index into the shared
                                            // string table, which is looked up by position. For
                                            // example, A1 holding shared index 0 ("Name") and B1
                                            // holding the number 42 give "Name 42 " for that row.
                                            // Cells absent from the XML add nothing, so column
                                            // positions are not kept. Other cells use their stored
                                            // CellValue, or their raw inner text when they have
                                            // none.
                                            text += (cell.DataType != null && cell.DataType.Value == CellValues.SharedString ? workbookPart.SharedStringTablePart.SharedStringTable.ElementAt(int.Parse(cell.InnerText)).InnerText : (cell.CellValue != null ? cell.CellValue.InnerText : cell.InnerText)) + " ";
                                        }
                                        // Ends each row, so rows with no stored cells still
                                        // produce an empty line.
                                        text += "\n";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Error reading the Excel file: " + ex.Message, ex);
            }
            return text;
        }
        /// <summary>
        /// Decides whether Outlook automation is available by checking only that the
        /// Outlook.Application ProgID key exists under HKEY_CLASSES_ROOT; it does not try to start
        /// Outlook.
        /// </summary>
        public static bool IsOutlookInstalled()
        {
            // Check if outlook is installed
            RegistryKey outlookKey = Registry.ClassesRoot.OpenSubKey("Outlook.Application");
            return outlookKey != null;
        }
        /// <summary>
        /// Reads a .msg file through Outlook. It returns the plain-text body followed by a labelled
        /// section for each attached file that holds no NUL bytes. Exceptions from Outlook or file
        /// access pass up to the caller.
        /// </summary>
        public static string ReadTextFromOutlookMsg(string filePath)
        {
            string text = "";
            Microsoft.Office.Interop.Outlook.Application outlookApp = new Microsoft.Office.Interop.Outlook.Application();
            // OpenSharedItem opens the file as an Outlook item. The cast throws
            // InvalidCastException when the file is not a mail item, such as a meeting or contact.
            MailItem mailItem = (MailItem)outlookApp.Session.OpenSharedItem(filePath);
            text = mailItem.Body;

            foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in mailItem.Attachments)
            {
                // Only by-value attachments (embedded file copies) are read; reference and
                // embedded-item attachments are skipped entirely, not even listed.
                if (attachment.Type == Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue)
                {
                    string tempDirectory = System.IO.Path.GetFullPath(System.IO.Path.GetTempPath());
                    // GetFileName strips any directory part of the attachment's name, so a name
                    // such as "..\a.txt" becomes "a.txt" before it is joined to the temp folder.
                    string attachmentPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(tempDirectory, System.IO.Path.GetFileName(attachment.FileName)));
                    // Skips the attachment unless its resolved path lies directly in the temp
                    // folder. The temp path is trimmed of its trailing separator so that
                    // "C:\Temp\" compares equal to the "C:\Temp" that GetDirectoryName returns.
                    if (!string.Equals(System.IO.Path.GetDirectoryName(attachmentPath), tempDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    attachment.SaveAsFile(attachmentPath);
                    // an image, PDF or other binary attachment holds NUL bytes and has no text to read
                    string attachmentContent = System.IO.File.ReadAllBytes(attachmentPath).Contains((byte)0) ? "" : System.IO.File.ReadAllText(attachmentPath);
                    // Binary attachments still get a header line with their name, followed by an
                    // empty body.
                    text += $"\nAttachment: {attachment.FileName}\n{attachmentContent}\n";
                    // Each attachment is deleted once read. Attachments with the same name reuse
                    // the same path one after another.
                    System.IO.File.Delete(attachmentPath); // Clean up temporary file
                }
            }
            // olDiscard closes the item without saving any changes back to the .msg file.
            mailItem.Close(OlInspectorClose.olDiscard);
            Marshal.ReleaseComObject(outlookApp);
            return text;
        }
        /// <summary>
        /// Sends one image to Vision text detection and returns the detected text, or an empty
        /// string when nothing is found.
        /// </summary>
        private static string ExtractTextFromImageFile(string FilePath)
        {
            // Load the image file
            Image image = Image.FromFile(FilePath);

            // Create the ImageAnnotatorClient
            ImageAnnotatorClient client = ImageAnnotatorClient.Create();

            // Perform text detection
            IReadOnlyList<EntityAnnotation> textAnnotations = client.DetectText(image);

            // Extract the detected text
            int count = 0;
            string detectedText = null;
            foreach (EntityAnnotation annotation in textAnnotations)
            {
                // In a DetectText result the first annotation holds the full detected text and
                // later ones hold single words, so only the first is kept.
                if (count < 1) detectedText += $"\r\n{annotation.Description}";
                count++;
            }
            // Null when there were no annotations; Trim also removes the leading line break added
            // above.
            return (detectedText ?? string.Empty).Trim();
        }
        /// <summary>
        /// Runs Vision document-text detection on every page of a TIFF. Each page is sent as its
        /// own single-frame image, and the output gets a page header, a blank line before each
        /// block and a space after each word.
        /// </summary>
        private static string ExtractTextFromMultiPageTiff(string tiffFilePath)
        {
            // Create the ImageAnnotatorClient
            ImageAnnotatorClient client = ImageAnnotatorClient.Create();

            // Read the multi-page TIFF file as a byte array
            byte[] imageBytes = System.IO.File.ReadAllBytes(tiffFilePath);

            // Create a StringBuilder to store the extracted text
            StringBuilder extractedText = new StringBuilder();

            // Use MemoryStream to create an Image object from the byte array
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(imageBytes))
            {
                // Create an Image object from the multi-page TIFF
                using (System.Drawing.Image multiPageImg = System.Drawing.Image.FromStream(memoryStream))
                {
                    // Get the total number of pages in the TIFF
                    int numPages = multiPageImg.GetFrameCount(FrameDimension.Page);
                    Console.WriteLine($"Total pages: {numPages}");

                    // Loop through each page of the TIFF and perform OCR
                    for (int i = 0; i < numPages; i++)
                    {
                        // Select the current page
                        multiPageImg.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, i);

                        // Convert the selected page to MemoryStream (byte array) for OCR processing
                        using (System.IO.MemoryStream pageMemoryStream = new System.IO.MemoryStream())
                        {
                            // Saving after SelectActiveFrame writes only the active frame, giving
                            // the single-page image that is sent to the service.
                            multiPageImg.Save(pageMemoryStream, System.Drawing.Imaging.ImageFormat.Tiff);
                            byte[] pageImageBytes = pageMemoryStream.ToArray();

                            // Load the current page as an Image for OCR processing
                            Image pageImage = Image.FromBytes(pageImageBytes);

                            // Perform OCR on the current page
                            TextAnnotation response = client.DetectDocumentText(pageImage);

                            // Check if response and response.Pages are not null
                            if (response != null && response.Pages != null)
                            {
                                // Print the number of blocks for the page
                                Console.WriteLine($"Page {i + 1} - Number of blocks: {response.Pages[0].Blocks.Count}");
                                foreach (Google.Cloud.Vision.V1.Page page in response.Pages)
                                {
                                    // The header number comes from the TIFF frame index, not the
                                    // Vision page index. For frame index 1 it adds "------>> Page
                                    // 2 <<--------" surrounded by blank lines.
                                    extractedText.Append("\n\n ------>> Page  " + (i + 1).ToString() + " <<--------\n\n");
                                    // Check if page.Blocks is not null
                                    if (page.Blocks != null)
                                    {
                                        foreach (Block block in page.Blocks)
                                        {
                                            extractedText.Append("\n\n");
                                            // Check if block.Paragraphs is not null
                                            if (block.Paragraphs != null)
                                            {
                                                foreach (Google.Cloud.Vision.V1.Paragraph paragraph in block.Paragraphs)
                                                {
                                                    // Check if paragraph.Words is not null
                                                    if (paragraph.Words != null)
                                                    {
                                                        foreach (Word word in paragraph.Words)
                                                        {
                                                            // Check if word.Symbols is not null
                                                            if (word.Symbols != null)
                                                            {
                                                                // Symbols are single characters; joining them gives
                                                                // the word text, and a space is added after each
                                                                // word.
                                                                foreach (Symbol symbol in word.Symbols)
                                                                {
                                                                    // Append the text of each symbol to the result
                                                                    extractedText.Append(symbol.Text);
                                                                }
                                                                extractedText.Append(" "); // Add a space after each word
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Handle the case where response or response.Pages is null (no text detected or any other issue)
                                Console.WriteLine($"Page {i + 1} - No text detected");
                            }
                        }
                    }
                }
            }
            // Trim removes the blank lines in front of the first page header as well as trailing
            // spaces.
            return extractedText.ToString().Trim();
        }
        /// <summary>
        /// Renders each PDF page to an image and sends it to Vision document-text detection. Words
        /// are joined with spaces and each paragraph ends with a newline; pages are not marked, so
        /// page text runs straight on.
        /// </summary>
        public static string ExtractTextFromMultiPagePdf(string pdfFilePath)
        {
            ImageAnnotatorClient client = ImageAnnotatorClient.Create();
            string textValue = "";
            using (var pdf = PdfDocument.Load(pdfFilePath))
            {
                if (pdf != null)
                {
                    int pages = pdf.PageCount;
                    for (int i = 0; i < pages; i++)
                    {
                        // Renders page i at 300 DPI on both axes. The final true is PdfiumViewer's
                        // for-printing flag.
                        using (var image = pdf.Render(i, 300, 300, true))
                        {
                            if (image != null)
                            {
                                using (var stream = new MemoryStream())
                                {
                                    // JPEG keeps the upload for a 300 DPI page much smaller than a
                                    // lossless format would.
                                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    byte[] pageImageBytes = stream.ToArray();

                                    if (pageImageBytes != null && pageImageBytes.Length > 0)
                                    {
                                        // No need for another 'using' for Image as it's created from bytes, not from an IDisposable
                                        Image googleImage = Image.FromBytes(pageImageBytes);
                                        if (googleImage != null)
                                        {
                                            // Perform OCR on the current page
                                            TextAnnotation response = client.DetectDocumentText(googleImage);

                                            if (response != null && response.Pages != null)
                                            {
                                                foreach (Google.Cloud.Vision.V1.Page page in response.Pages)
                                                {
                                                    if (page.Blocks != null)
                                                    {
                                                        foreach (Block block in page.Blocks)
                                                        {
                                                            if (block.Paragraphs != null)
                                                            {
                                                                foreach (Google.Cloud.Vision.V1.Paragraph paragraph in block.Paragraphs)
                                                                {
                                                                    if (paragraph.Words != null)
                                                                    {
                                                                        foreach (Word word in paragraph.Words)
                                                                        {
                                                                            if (word.Symbols != null)
                                                                            {
                                                                                foreach (Symbol symbol in word.Symbols)
                                                                                {
                                                                                    textValue += symbol.Text;
                                                                                }
                                                                                textValue += " ";
                                                                            }
                                                                        }
                                                                    }
                                                                    // A newline is added for every paragraph, even one
                                                                    // with no words, so empty paragraphs show up as
                                                                    // blank lines.
                                                                    textValue += "\n";
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returned untrimmed, unlike the TIFF and image paths.
            return textValue;
        }
        /// <summary>
        /// Runs until the process exits. The awaits only give up the UI thread during the
        /// five-second delays; extraction and web-service calls run synchronously on the UI thread.
        /// </summary>
        private async void buttonStart_Click(object sender, EventArgs e)
        {
            // Points the Google client library at key.json, resolved against the current working
            // directory, for every ImageAnnotatorClient created in this process.
            Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", "key.json");
            // Disabled so a second click cannot start a second loop; nothing ever enables it
            // again.
            buttonStart.Enabled = false;

            string TempDirectory = System.Windows.Forms.Application.StartupPath + "\\temp";
            // Collapses a doubled separator. When StartupPath is a drive root such as "C:\", the
            // join gives "C:\\temp", which becomes "C:\temp".
            TempDirectory = TempDirectory.Replace("\\\\", "\\");
            string FileName = "OCRImageData";
            while (true)
            {
                try
                {
                    // A new service proxy is created on every pass, so a failed pass does not
                    // reuse an earlier proxy.
                    Daphne_OCR.com.rennenor.app.FolderSync FolderSyncService = new Daphne_OCR.com.rennenor.app.FolderSync();
                    DataSet DataSetObj = FolderSyncService.RevisionIDListForOCR();
                    // Only the first table of the returned set is read, and each row must have an
                    // "ID" column that converts to an int.
                    DataTable DataTableObj = DataSetObj.Tables[0];
                    foreach (DataRow DataRowObj in DataTableObj.Rows)
                    {
                        // a revision that fails stays in the list for a later pass; the others go on
                        try
                        {
                            int RevisionID = Convert.ToInt32(DataRowObj["ID"]);
                            // The extension includes its leading dot. It is used both to name the
                            // temp file and to choose the extractor.
                            string ImageExtention = FolderSyncService.GetRevisionFileExtention(RevisionID);

                            // FileMode.Create truncates the one shared temp file for each
                            // revision. The temp folder must already exist, or this throws and the
                            // revision is skipped for this pass.
                            using (FileStream fs = new FileStream(TempDirectory + "\\" + FileName + ImageExtention, FileMode.Create))
                            {
                                // The file content arrives as an array of byte chunks, which are
                                // written in order to rebuild the file.
                                Byte[][] binaryData = FolderSyncService.GetRevisionFileImage(RevisionID);
                                foreach (byte[] bytes in binaryData)
                                {
                                    fs.Write(bytes, 0, bytes.Length);
                                }
                            }
                            // Comparisons are case-insensitive through ToUpper. Any extension not
                            // listed below, including one with no match at all, is sent to image
                            // text detection.
                            if (ImageExtention.ToUpper() == ".TIFF" || ImageExtention.ToUpper() == ".TIF")
                            {
                                textBoxOCR.Text = ExtractTextFromMultiPageTiff(TempDirectory + "\\" + FileName + ImageExtention);
                            }
                            else if (ImageExtention.ToUpper() == ".PDF")
                            {
                                textBoxOCR.Text = ExtractTextFromMultiPagePdf(TempDirectory + "\\" + FileName + ImageExtention);
                            }
                            else if (ImageExtention.ToUpper() == ".DOCX")
                            {
                                textBoxOCR.Text = ReadTextFromDocx(TempDirectory + "\\" + FileName + ImageExtention);
                            }
                            else if (ImageExtention.ToUpper() == ".XLSX")
                            {
                                textBoxOCR.Text = ReadTextFromXlsx(TempDirectory + "\\" + FileName + ImageExtention);
                            }
                            else if (ImageExtention.ToUpper() == ".PPTX")
                            {
                                textBoxOCR.Text = ReadTextFromPptx(TempDirectory + "\\" + FileName + ImageExtention);
                            }
                            else if (ImageExtention.ToUpper() == ".MSG")
                            {
                                if (IsOutlookInstalled())
                                {
                                    textBoxOCR.Text = ReadTextFromOutlookMsg(TempDirectory + "\\" + FileName + ImageExtention);
                                }
                                else
                                {
                                    // This notice is stored as the revision's OCR result, because
                                    // the upload below reads the text box.
                                    textBoxOCR.Text = "Outlook is not installed on this system. Install MS Outlook to extract text for msg extension.";
                                }
                            }
                            else
                            {
                                textBoxOCR.Text = ExtractTextFromImageFile(TempDirectory + "\\" + FileName + ImageExtention);
                            }

                            // The extracted text stays on screen for five seconds before it is
                            // uploaded.
                            await Task.Delay(5 * 1000);

                            // Sends the text box contents, not the extractor's return value, so
                            // anything written to the box between assignment and upload is what
                            // gets stored.
                            FolderSyncService.UpdateOCRResult(RevisionID, textBoxOCR.Text);
                        }
                        catch (System.Exception exception)
                        {
                            // A failed revision only shows its error. UpdateOCRResult is skipped
                            // for it, and the loop moves on to the next row.
                            textBoxOCR.Text = "Error : " + exception.Message;
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    // Catches failures in creating the proxy or fetching the revision list, so the
                    // loop survives an unreachable service and tries again next pass.
                    textBoxOCR.Text = "Error : " + exception.Message;
                }
                // Pauses five seconds between passes and then clears the display before asking for
                // the next list.
                await Task.Delay(5 * 1000);
                textBoxOCR.Text = "";
            }
        }
    }
}
