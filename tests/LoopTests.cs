using System;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace Daphne_OCR.Tests
{
    public class LoopTests
    {
        [Fact]
        public void StartOcrProcessingStoresEachRevisionsTextAndLeavesOnlyTheFailingOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), "foldersync-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (WordprocessingDocument doc = WordprocessingDocument.Create(Path.Combine(folder, "7.docx"), DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("Invoice for March")))));
            }
            File.WriteAllBytes(Path.Combine(folder, "8.msg"), new byte[] { 1, 2, 3 });
            // a revision that fails comes first; a TIFF stored as .tif goes the multi-page way
            File.WriteAllBytes(Path.Combine(folder, "5.tiff"), new byte[] { 1, 2, 3 });
            File.Copy(OcrTests.SaveWords("ARCHIVE COPY", ImageFormat.Tiff), Path.Combine(folder, "6.tif"));
            FolderSync.Host.Start(folder, "http://localhost:8731/");
            // Mono's settings provider reads the test host's config, not this assembly's
            Properties.Settings.Default["Daphne_OCR_com_rennenor_app_FolderSync"] = "http://localhost:8731/FolderSync.asmx";
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "temp"));

            Thread ui = new Thread(() =>
            {
                Form1 form = new Form1();
                form.Shown += (sender, e) => ((Button)form.Controls.Find("buttonStart", false)[0]).PerformClick();
                // A Windows Forms timer ticks on the UI thread, so Close runs on the thread that
                // owns the form.
                System.Windows.Forms.Timer poll = new System.Windows.Forms.Timer { Interval = 500 };
                DateTime end = DateTime.Now.AddSeconds(90);
                poll.Tick += (sender, e) =>
                {
                    // 8 is the highest ID and the service lists IDs in ascending order, so its
                    // result is awaited as the last one. The deadline keeps a stalled run from
                    // hanging the test.
                    if (File.Exists(Path.Combine(folder, "8.ocr.txt")) || DateTime.Now > end)
                    {
                        form.Close();
                    }
                };
                poll.Start();
                Application.Run(form);
            });
            // Windows Forms wants its message loop on an STA thread. Join returns once
            // Application.Run ends with the form's closing.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ui.Join();

            // 6.tif gets the same page marker as the TIFF case in OcrTests.
            Assert.Equal("------>> Page  1 <<--------\n\n\n\nARCHIVE COPY", File.ReadAllText(Path.Combine(folder, "6.ocr.txt")));
            Assert.Equal("Invoice for March", File.ReadAllText(Path.Combine(folder, "7.ocr.txt")));
            // nothing registers Outlook.Application in Mono's registry here
            Assert.StartsWith("Outlook is not installed on this system.", File.ReadAllText(Path.Combine(folder, "8.ocr.txt")));
            DataSet left = new com.rennenor.app.FolderSync().RevisionIDListForOCR();
            // Only 5, the junk TIFF, has no result file, so it alone is still listed.
            Assert.Equal(5, Assert.Single(left.Tables[0].Rows.Cast<DataRow>())["ID"]);
        }
    }
}
