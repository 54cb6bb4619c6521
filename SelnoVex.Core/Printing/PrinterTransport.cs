/*
 * Delivers a finished byte stream to the destination named by a PrinterProfile. SendAsync chooses
 * the route from the profile's Connection: a TCP socket, a file written whole, or the Windows
 * spooler for any other value. On every route the bytes pass on unchanged; the spooler job is
 * marked RAW so the driver does not render it. ListWindowsPrinters supplies names for
 * WindowsPrinterName, and the native declarations at the end serve only the two spooler methods.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace SelnoVex.Core.Printing;

/// <summary>
/// How bytes leave the machine for a label printer: a network address, a
/// file, or a Windows printer queue. Network printers take the label straight
/// on their TCP port; Windows printers take the same commands through the
/// driver as a raw job.
/// </summary>
public static class PrinterTransport
{
    public static async Task SendAsync(PrinterProfile p, byte[] data, string jobName = "SelnoVex Designer Pro", CancellationToken ct = default)
    {
        switch (p.Connection)
        {
            case PrinterConnection.Network:
                await SendNetworkAsync(p.Host, p.Port, data, ct);
                break;
            case PrinterConnection.File:
                if (string.IsNullOrWhiteSpace(p.FilePath))
                    throw new InvalidOperationException("Choose a file path for this printer.");
                await File.WriteAllBytesAsync(p.FilePath, data, ct);
                break;
            default:
                // The spooler calls block, so they run on a pool thread. The token only prevents
                // the work if it is cancelled before the work starts.
                await Task.Run(() => SendRawToWindowsPrinter(p.WindowsPrinterName, data, jobName), ct);
                break;
        }
    }

    /// <summary>Send raw bytes to a printer's TCP port.</summary>
    public static async Task SendNetworkAsync(string host, int port, byte[] data, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(host))
            throw new InvalidOperationException("Enter the printer's IP address.");
        using var client = new TcpClient();
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeout.CancelAfter(TimeSpan.FromSeconds(5)); // a printer that is off or unreachable must not hang the UI forever
        // Only the connect uses the five-second timer; the write, flush and delay use the caller's
        // token alone. A timeout becomes an IOException with a readable message, while the
        // caller's own cancellation propagates unchanged.
        try { await client.ConnectAsync(host, port, timeout.Token); }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        { throw new IOException($"No answer from the printer at {host}:{port}. Check it is switched on and on the same network."); }
        using var stream = client.GetStream();
        await stream.WriteAsync(data, ct);
        await stream.FlushAsync(ct);
        await Task.Delay(150, ct); // let the last packet out before the socket closes
    }

    // ---------------------------------------------------------- Windows spooler

    public static void SendRawToWindowsPrinter(string printerName, byte[] data, string jobName)
    {
        // The spooler calls must run in order: open, start document, start page, write, end page,
        // end document, close. The nested finally blocks end the document and close the handle
        // even when a later step throws. Each error reads the last Win32 error right after the
        // call that failed.
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException("Windows printing needs Windows.");
        if (string.IsNullOrWhiteSpace(printerName))
            throw new InvalidOperationException("Choose a Windows printer for this profile.");
        if (!OpenPrinter(printerName, out var h, IntPtr.Zero))
            throw new IOException($"Cannot open printer \"{printerName}\": {new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message}");
        try
        {
            var di = new DOCINFO { pDocName = jobName, pDataType = "RAW" };
            if (StartDocPrinter(h, 1, di) == 0)
                throw new IOException("The printer refused the job: " + new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message);
            try
            {
                StartPagePrinter(h);
                // A short write counts as failure, so a partly sent label raises IOException.
                if (!WritePrinter(h, data, data.Length, out var written) || written != data.Length)
                    throw new IOException("Not all data reached the printer: " + new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message);
                EndPagePrinter(h);
            }
            finally { EndDocPrinter(h); }
        }
        finally { ClosePrinter(h); }
    }

    public static List<string> ListWindowsPrinters()
    {
        var names = new List<string>();
        if (!OperatingSystem.IsWindows()) return names;
        // This first call passes no buffer, only to learn the byte size needed. A size of zero
        // returns the empty list.
        EnumPrinters(PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS, null, 4, IntPtr.Zero, 0, out var need, out _);
        if (need == 0) return names;
        var buf = Marshal.AllocHGlobal((int)need);
        try
        {
            // The second call fills the buffer with PRINTER_INFO_4 records and the strings they
            // point to. The names must therefore be copied out before the buffer is freed.
            if (!EnumPrinters(PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS, null, 4, buf, need, out _, out var ret)) return names;
            var size = Marshal.SizeOf<PRINTER_INFO_4>();
            for (int i = 0; i < ret; i++)
            {
                // Records sit back to back, so record i starts at the buffer plus i times the
                // marshalled struct size.
                var info = Marshal.PtrToStructure<PRINTER_INFO_4>(buf + i * size);
                names.Add(info.pPrinterName);
            }
        }
        finally { Marshal.FreeHGlobal(buf); }
        return names;
    }

    /// <summary>
    /// The two flags are combined to list both the printers on this machine and the printer
    /// connections.
    /// </summary>
    private const uint PRINTER_ENUM_LOCAL = 0x02;
    private const uint PRINTER_ENUM_CONNECTIONS = 0x04;

    [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);
    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr hPrinter);
    [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO di);
    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndDocPrinter(IntPtr hPrinter);
    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool StartPagePrinter(IntPtr hPrinter);
    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool EndPagePrinter(IntPtr hPrinter);
    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

    [DllImport("winspool.drv", EntryPoint = "EnumPrintersW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumPrinters(uint flags, string? name, uint level, IntPtr pPrinterEnum,
                                            uint cbBuf, out uint pcbNeeded, out uint pcReturned);

    /// <summary>
    /// Field order must match the native DOC_INFO_1 layout. Because this is a class, the marshaller
    /// passes it as a pointer. A null pOutputFile sends the job to the printer rather than to a
    /// file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class DOCINFO
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string? pDocName;
        [MarshalAs(UnmanagedType.LPWStr)] public string? pOutputFile;
        [MarshalAs(UnmanagedType.LPWStr)] public string? pDataType;
    }
    /// <summary>
    /// Field order must match the native level-4 record, since records are read by position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct PRINTER_INFO_4
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string pPrinterName;
        [MarshalAs(UnmanagedType.LPWStr)] public string pServerName;
        public uint Attributes;
    }
}
