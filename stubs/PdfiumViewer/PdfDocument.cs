// Stand-in for PdfiumViewer, which NuGet does not serve here: renders PDF pages for real with
// the PDFium library of the bblanchon.PDFium.Linux package, by P/Invoke. Only the members Form1 calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    public sealed class PdfDocument : IDisposable
    {
        private const int FPDF_ANNOT = 0x01;
        private const int FPDF_PRINTING = 0x800;
        private const int FPDFBitmap_BGRA = 4;

        private static readonly object InitLock = new object();
        private static bool initialized;

        private IntPtr data;
        private IntPtr document;

        [DllImport("pdfium")]
        private static extern void FPDF_InitLibrary();

        [DllImport("pdfium")]
        private static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, string password);

        [DllImport("pdfium")]
        private static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport("pdfium")]
        private static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport("pdfium")]
        private static extern IntPtr FPDF_LoadPage(IntPtr document, int index);

        [DllImport("pdfium")]
        private static extern void FPDF_ClosePage(IntPtr page);

        [DllImport("pdfium")]
        private static extern double FPDF_GetPageWidth(IntPtr page);

        [DllImport("pdfium")]
        private static extern double FPDF_GetPageHeight(IntPtr page);

        [DllImport("pdfium")]
        private static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);

        [DllImport("pdfium")]
        private static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

        [DllImport("pdfium")]
        private static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        [DllImport("pdfium")]
        private static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

        private PdfDocument(byte[] bytes)
        {
            lock (InitLock)
            {
                if (!initialized)
                {
                    FPDF_InitLibrary();
                    initialized = true;
                }
            }
            // PDFium reads the document from this memory until it is closed
            data = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, data, bytes.Length);
            document = FPDF_LoadMemDocument(data, bytes.Length, null);
            if (document == IntPtr.Zero)
            {
                Marshal.FreeHGlobal(data);
                // A document PDFium cannot open gives an IOException here, where PdfiumViewer
                // throws its own PdfException.
                throw new IOException("PDFium could not load the document.");
            }
        }

        public int PageCount
        {
            get { return FPDF_GetPageCount(document); }
        }

        public static PdfDocument Load(string path)
        {
            return new PdfDocument(File.ReadAllBytes(path));
        }

        public System.Drawing.Image Render(int page, float dpiX, float dpiY, bool forPrinting)
        {
            IntPtr pdfPage = FPDF_LoadPage(document, page);
            if (pdfPage == IntPtr.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(page));
            }
            try
            {
                // the page's size is in points, 72 to the inch
                int width = (int)(FPDF_GetPageWidth(pdfPage) * dpiX / 72);
                int height = (int)(FPDF_GetPageHeight(pdfPage) * dpiY / 72);
                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                bitmap.SetResolution(dpiX, dpiY);
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                IntPtr pdfBitmap = FPDFBitmap_CreateEx(width, height, FPDFBitmap_BGRA, bits.Scan0, bits.Stride);
                FPDFBitmap_FillRect(pdfBitmap, 0, 0, width, height, 0xFFFFFFFF);
                FPDF_RenderPageBitmap(pdfBitmap, pdfPage, 0, 0, width, height, 0, FPDF_ANNOT | (forPrinting ? FPDF_PRINTING : 0));
                FPDFBitmap_Destroy(pdfBitmap);
                bitmap.UnlockBits(bits);
                return bitmap;
            }
            finally
            {
                FPDF_ClosePage(pdfPage);
            }
        }

        public void Dispose()
        {
            if (document != IntPtr.Zero)
            {
                FPDF_CloseDocument(document);
                Marshal.FreeHGlobal(data);
                document = IntPtr.Zero;
            }
        }
    }
}
