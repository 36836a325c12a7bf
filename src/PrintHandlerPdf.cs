using dranetix.Services;
using Spire.Pdf;
using Spire.Pdf.Print;
using System;

namespace dranetix
{
    class PrintHandlerPdf
    {
        /// <summary>
        /// Loads the PDF file and prints it page by page on the given printer.
        /// If the print job is successful it returns true, otherwise it returns false and writes the log message to the activity log.
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="file"></param>
        /// <param name="documentName"></param>
        /// <returns></returns>
        public static bool SendFileToPrinter(string printerName, string file, string documentName)
        {
            try
            {
                PdfDocument doc = new PdfDocument(file);
                // Page numbers are 1-based. Each page is printed as its own job.
                for (int i = 1; i <= doc.Pages.Count; i++)
                {
                    if (i > 1)
                    {
                        // The document is reloaded for every page after the first, so each print
                        // begins from fresh settings; the earlier instance is disposed first.
                        doc.Dispose();
                        doc = new PdfDocument(file);
                    }

                    PdfPrintSettings printSetting = doc.PrintSettings;
                    printSetting.SelectPageRange(i, i);
                    // StandardPrintController prints without showing the progress dialog.
                    printSetting.PrintController = new System.Drawing.Printing.StandardPrintController();
                    printSetting.SelectSinglePageLayout(PdfSinglePageScalingMode.ActualSize);
                    printSetting.PrinterName = printerName;
                    printSetting.DocumentName = documentName;
                    doc.Print();
                }
                doc.Dispose();

                // Any page that fails returns false, but the pages already printed are not undone.
                return true;
            }
            catch (Exception ex)
            {
                MenuAccessor.ActivityMenu.AddToActivityLog("Error occurred when attempting to print PDF: " + ex.Message);
                return false;
            }
        }
    }
}
