/*
 * Prints raw bytes through the Windows spooler by P/Invoke into winspool.drv, running on a
 * thread-pool thread because the calls block. WriteBytesAsync follows the spooler's order: open
 * the printer, start a document, start a page, write, end the page, end the document, close.
 * Nested finally blocks end the document and close the handle even when a later step throws.
 * ProbeAsync only opens and closes a printer handle.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace LanlaRo.Hardware;

/// <summary>
/// A RAW job through the Windows spooler. Where winspool.drv is missing, printing throws and the
/// probe says false.
/// </summary>
public sealed class WinspoolPrinterTarget(string printerName) : IPrinterTarget
{
    public Task WriteBytesAsync(byte[] data) => Task.Run(() =>
    {
        // With no arguments, Win32Exception takes the last Win32 error, which SetLastError = true
        // on the imports preserves for it.
        if (!OpenPrinter(printerName, out var printer, IntPtr.Zero)) throw new Win32Exception();
        try
        {
            if (StartDocPrinter(printer, 1, new DocInfo()) == 0) throw new Win32Exception();
            try
            {
                if (!StartPagePrinter(printer)) throw new Win32Exception();
                // EndPagePrinter runs before the check so the page is ended even after a failed
                // write. A short write, such as 80 of 100 bytes, also counts as a failure.
                var ok = WritePrinter(printer, data, data.Length, out var written);
                EndPagePrinter(printer);
                if (!ok || written != data.Length) throw new Win32Exception();
            }
            finally { EndDocPrinter(printer); }
        }
        finally { ClosePrinter(printer); }
    });

    public Task<bool> ProbeAsync() => Task.Run(() =>
    {
        try
        {
            if (!OpenPrinter(printerName, out var printer, IntPtr.Zero)) return false;
            ClosePrinter(printer);
            return true;
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException) { return false; }
    });

    /// <summary>
    /// The sequential Unicode layout lets the marshaller pass this as the level-1 document info
    /// that StartDocPrinter is called with. OutputFile stays null, so the job goes to the printer,
    /// and the RAW data type hands the bytes to the device unchanged.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private sealed class DocInfo
    {
        public string DocName = "Kassenbeleg";
        public string? OutputFile;
        public string DataType = "RAW";
    }

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinter(string name, out IntPtr printer, IntPtr defaults);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr printer);

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int StartDocPrinter(IntPtr printer, int level, [In] DocInfo docInfo);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndDocPrinter(IntPtr printer);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool StartPagePrinter(IntPtr printer);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndPagePrinter(IntPtr printer);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool WritePrinter(IntPtr printer, byte[] data, int count, out int written);
}
