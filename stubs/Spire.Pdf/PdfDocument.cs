// Stand-in for the Spire.Pdf library (the PDF renderer the client uses on Windows), which is not
// served here. It holds only the members PrintHandlerPdf calls. It has no renderer: it counts a
// file's pages and keeps the print settings, and Print() fails, so the client logs that the PDF
// could not be printed.
using System.Text.RegularExpressions;
using Spire.Pdf.Print;

namespace Spire.Pdf
{
    public class PdfDocument : IDisposable
    {
        public PdfDocument(string fileName)
        {
            string text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(fileName));
            Pages = new PdfPageCollection(Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count);
        }

        public PdfPageCollection Pages { get; }

        public PdfPrintSettings PrintSettings { get; } = new PdfPrintSettings();

        public void Print()
        {
            throw new NotSupportedException("The Spire.Pdf stand-in has no renderer, so " + PrintSettings.DocumentName
                + " was not sent to " + PrintSettings.PrinterName + ".");
        }

        // The whole file is read in the constructor, so there is nothing to release.
        public void Dispose()
        {
        }
    }

    public class PdfPageCollection
    {
        public PdfPageCollection(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }
}

namespace Spire.Pdf.Print
{
    public enum PdfSinglePageScalingMode
    {
        FitSize,
        ActualSize,
    }

    public class PdfPrintSettings
    {
        public int FromPage { get; private set; }
        public int ToPage { get; private set; }
        public PdfSinglePageScalingMode ScalingMode { get; private set; }
        public System.Drawing.Printing.PrintController? PrintController { get; set; }
        public string? PrinterName { get; set; }
        public string? DocumentName { get; set; }

        public void SelectPageRange(int from, int to)
        {
            FromPage = from;
            ToPage = to;
        }

        public void SelectSinglePageLayout(PdfSinglePageScalingMode mode)
        {
            ScalingMode = mode;
        }
    }
}
