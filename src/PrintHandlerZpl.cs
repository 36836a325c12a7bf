using System;
using System.IO;
using System.Runtime.InteropServices;

namespace dranetix
{
    // This is the windows typical printer writer

    /// <summary>
    /// Class used to interact with the C# spool wrappers
    /// </summary>
    public class PrintHandlerZpl
    {
        /// <summary>
        /// See interop Dll for usage.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DOCINFOA
        {
            /// <summary>
            /// Each string field is marshalled as a null-terminated ANSI string, to match the
            /// StartDocPrinterA entry point.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string ?pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string ?pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string ?pDataType;
        }
        /// <summary>
        /// See interop Dll for usage.
        /// </summary>
        /// <returns></returns>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        /// <summary>
        /// See interop Dll for usage.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// See interop Dll for usage.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        /// <summary>
        /// See interop Dll for usage.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        /// <summary>
        /// See interop Dll for usage.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// See interop Dll for usage.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// See interop Dll for usage.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);


        /// <summary>
        /// Sends bytes in a certain address to printer using the std windows driver
        /// </summary>
        /// <param name="szPrinterName">Printer to send the data to</param>
        /// <param name="pBytes">Address of the data to send</param>
        /// <param name="dwCount">Size of data to send</param>
        /// <param name="documentName">Document in the print queue</param>
        /// <returns></returns>
        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, Int32 dwCount, string documentName)
        {
            // dwError is captured after a failure but never returned, so callers only see the
            // boolean result.
            Int32 dwError = 0, dwWritten = 0;
            var hPrinter = new IntPtr(0);
            var di = new DOCINFOA();
            // bSuccess is set only by WritePrinter, so any failure to open the printer, start the
            // document or start the page leaves it false.
            var bSuccess = false; // Assume failure unless you specifically succeed.

            di.pDocName = documentName;
            // The RAW data type makes the spooler pass the bytes unchanged to the printer, so
            // label-printer commands reach the device as written.
            di.pDataType = "RAW";

            // Open the printer.
            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                // Start a document.
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    // Start a page.
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write your bytes.
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        // Each successful Start call is paired with its End call, and Close always
                        // follows a successful Open, so no printer handle is left open, even when
                        // the write fails.
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
             
            
            // Marshal.GetLastWin32Error only reports the failing call because the imports declare
            // SetLastError = true.
            if (bSuccess == false)
            {
                dwError = Marshal.GetLastWin32Error();
            }
            return bSuccess;
        }

        /// <summary>
        /// Sends bytes from a file to a printer using the std windows driver
        /// </summary>
        /// <param name="szPrinterName">Printer name</param>
        /// <param name="szFileName">File to send data from</param>
        /// <param name="documentName">Document in the print queue</param>
        /// <returns></returns>
        public static bool SendFileToPrinter(string szPrinterName, string szFileName, string documentName)
        {
            // Open the file.
            using var fs = new FileStream(szFileName, FileMode.Open);
            // Create a BinaryReader on the file.
            using var br = new BinaryReader(fs);
            // Convert.ToInt32 throws for files of 2 GiB or more, because WritePrinter takes an int
            // count.
            Byte[] bytes = new Byte[fs.Length];
            var bSuccess = false;
            // Unmanaged pointer.
            var pUnmanagedBytes = new IntPtr(0);
            // nLength also sets the size of the unmanaged buffer, so the read length and the
            // allocated size always match.
            int nLength = Convert.ToInt32(fs.Length);
            // Read contents of the file into the array.
            bytes = br.ReadBytes(nLength);
            // Allocate some unmanaged memory for those bytes.
            pUnmanagedBytes = Marshal.AllocCoTaskMem(nLength);
            // Copy the managed byte array into the unmanaged array.
            Marshal.Copy(bytes, 0, pUnmanagedBytes, nLength);
            // Send the unmanaged bytes to the printer.
            bSuccess = SendBytesToPrinter(szPrinterName, pUnmanagedBytes, nLength, documentName);
            // Free the unmanaged memory that you allocated earlier.
            Marshal.FreeCoTaskMem(pUnmanagedBytes);
            // The file stream and reader are disposed when the method returns.
            return bSuccess;
        }

        /// <summary>
        /// Sends bytes from a string to a printer using the std windows driver
        /// </summary>
        /// <param name="szPrinterName">Printer to send the data to</param>
        /// <param name="szString">Content to send</param>
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            // dwCount is the ANSI byte count, up to the terminating null, so characters that take
            // several bytes are counted in full.
            IntPtr pBytes;
            Int32 dwCount = 0;
            // Assume that the printer is expecting ANSI text, and then convert
            // the string to ANSI text.
            pBytes = Marshal.StringToCoTaskMemAnsi(szString);
            // How many bytes are in the converted string?
            while (Marshal.ReadByte(pBytes, dwCount) != 0) dwCount++;
            // Send the converted ANSI string to the printer.
            var bSuccess = SendBytesToPrinter(szPrinterName, pBytes, dwCount, "Quasalin");
            // Free the unmanaged memory that you allocated earlier.
            Marshal.FreeCoTaskMem(pBytes);

            // Returns whether the send succeeded.
            return bSuccess;
        }
    }
}
