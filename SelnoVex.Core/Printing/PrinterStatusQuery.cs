/*
 * Sends a status question to a network label printer and turns the reply into a PrinterStatusInfo.
 * QueryNetworkAsync picks the question by language and writes it over one TCP connection. It
 * collects bytes until the reply looks complete, then hands them to ParseTspl (first byte only) or
 * ParseZpl (the whole reply as ASCII). The parsers also work on their own with data read
 * elsewhere. Each query opens and closes its own connection, and no state is shared between calls.
 */
using System.Net.Sockets;
using System.Text;
using SelnoVex.Core.Model;

namespace SelnoVex.Core.Printing;

/// <summary>
/// Asks the printer about itself and reads the straight answer.
///
/// Both languages have a question built in. TSPL answers with one status byte.
/// ZPL's "~HS" answer carries lines of fields: one for paper and labels, one
/// for the head and ribbon. CPCL printers are not asked and come back Unknown.
///
/// The answer tells what the printer is seeing, not whether a label has been
/// printed.
/// </summary>
public static class PrinterStatusQuery
{
    public static readonly byte[] TsplQuery = { 0x1B, 0x21, 0x3F };           // ESC ! ?
    public static readonly byte[] ZplQuery = Encoding.ASCII.GetBytes("~HS\r\n");

    /// <summary>
    /// Each set bit adds its state, so several can come back together. For example, 0x05 gives
    /// OutOfPaper and HeadOpen, and 0x00 leaves the list empty. Bits 0x01 and 0x40 share one test,
    /// so HeadOpen is added once even when both are set.
    /// </summary>
    public static PrinterStatusInfo ParseTspl(byte b)
    {
        var problems = new List<PrinterState>();
        if ((b & 0x04) != 0) problems.Add(PrinterState.OutOfPaper);
        if ((b & 0x01) != 0 || (b & 0x40) != 0) problems.Add(PrinterState.HeadOpen);
        if ((b & 0x02) != 0) problems.Add(PrinterState.PaperJam);
        if ((b & 0x08) != 0) problems.Add(PrinterState.RibbonOut);
        if ((b & 0x10) != 0) problems.Add(PrinterState.Paused);
        if ((b & 0x80) != 0) problems.Add(PrinterState.Error);
        return PrinterStatusInfo.From(problems, $"status byte 0x{b:X2}");
    }

    public static PrinterStatusInfo ParseZpl(string answer)
    {
        if (string.IsNullOrWhiteSpace(answer)) return PrinterStatusInfo.Unknown("no answer");
        // Splitting on STX, ETX, CR and LF separates the lines however the printer frames them.
        // Fragments without a comma are dropped so they are not counted as lines.
        var lines = answer.Split(new[] { '\x02', '\x03', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                          .Select(l => l.Trim()).Where(l => l.Contains(','))
                          .ToList();
        // A flag counts only when the field is exactly "1" after trimming. A missing field reads
        // as off, so a short line cannot throw.
        bool On(string[] f, int i) => i < f.Length && f[i].Trim() == "1";
        if (lines.Count < 2) return PrinterStatusInfo.Unknown("short answer");
        var first = lines[0].Split(',');
        var second = lines[1].Split(',');
        var problems = new List<PrinterState>();
        // Only the first two comma lines are read. Fields 1 and 2 of the first line give
        // OutOfPaper and Paused, and fields 2 to 4 of the second give HeadOpen and RibbonOut. For
        // example, a first line "x,1,0" yields OutOfPaper alone.
        if (On(first, 1)) problems.Add(PrinterState.OutOfPaper);
        if (On(second, 2)) problems.Add(PrinterState.HeadOpen);
        // RibbonOut needs both fields 3 and 4 set; either one alone adds nothing.
        if (On(second, 3) && On(second, 4)) problems.Add(PrinterState.RibbonOut);
        if (On(first, 2)) problems.Add(PrinterState.Paused);
        return PrinterStatusInfo.From(problems, "~HS");
    }

    /// <summary>
    /// Ask a network printer, read its answer, close. Bounded by a timer and
    /// the token; a silent printer comes back as Unknown rather than an error.
    /// </summary>
    public static async Task<PrinterStatusInfo> QueryNetworkAsync(string host, int port,
                                                PrinterLanguage language,
                                                int timeoutMs = 1500,
                                                CancellationToken ct = default)
    {
        if (language == PrinterLanguage.CPCL)
            return new PrinterStatusInfo { State = PrinterState.Unknown,
                                           Detail = "status is not checked for CPCL printers" };
        try
        {
            using var client = new TcpClient();
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // One timer covers connect, write and read together, so a slow connect leaves less
            // time for the reply.
            cts.CancelAfter(timeoutMs);
            // A timeout while the caller's token is still uncancelled, or a refused socket, is
            // reported as Offline. Cancellation by the caller is not caught and propagates.
            try { await client.ConnectAsync(host, port, cts.Token); }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            { return new PrinterStatusInfo { State = PrinterState.Offline, Problems = new []{PrinterState.Offline}, Detail = "no connection" }; }
            catch (SocketException)
            { return new PrinterStatusInfo { State = PrinterState.Offline, Problems = new []{PrinterState.Offline}, Detail = "connection refused" }; }

            using var stream = client.GetStream();
            await stream.WriteAsync(language == PrinterLanguage.ZPL ? ZplQuery : TsplQuery, cts.Token);

            var got = new MemoryStream();
            var buf = new byte[512];
            try
            {
                while (true)
                {
                    var n = await stream.ReadAsync(buf, cts.Token);
                    if (n <= 0) break;
                    got.Write(buf, 0, n);
                    if (language != PrinterLanguage.ZPL) break; // TSPL's answer is one byte
                    // A ZPL reply counts as complete once three ETX bytes have arrived. The whole
                    // buffer is recounted after every read, so ETX bytes spread over several reads
                    // are still found.
                    if (got.ToArray().Count(x => x == 0x03) >= 3) break;
                }
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { }
            // A timeout during reading is swallowed above, so whatever had already arrived is
            // still parsed.
            var bytes = got.ToArray();
            if (bytes.Length == 0) return PrinterStatusInfo.Unknown("no reply");
            return language == PrinterLanguage.ZPL
                ? ParseZpl(Encoding.ASCII.GetString(bytes))
                : ParseTspl(bytes[0]);
        }
        catch (Exception ex) when (ex is IOException or SocketException)
        { return PrinterStatusInfo.Unknown(ex.Message); }
    }
}
