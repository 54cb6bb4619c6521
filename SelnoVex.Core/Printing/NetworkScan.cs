/*
 * Looks for label printers by attempting a TCP connection on one port to every address of each
 * local IPv4 /24. For each host that accepts, it sends two query strings and keeps the readable
 * part of the first usable reply as a model name. LocalPrefixes supplies the prefixes, and
 * FindAsync fans out over the hosts with at most 64 probes running at a time. IsOpenAsync,
 * IdentifyAsync and AskAsync each open a separate short-lived connection. Connection and read
 * failures are swallowed and read as "no printer" or "no name", so an unreachable host never makes
 * the scan fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SelnoVex.Core.Printing;

/// <summary>
/// One printer the scan found.
/// </summary>
/// <param name="Host">IP address.</param>
/// <param name="Port">Port it answered on.</param>
/// <param name="Model">What it calls itself, when it says; empty when it stays quiet.</param>
public sealed record FoundPrinter(string Host, int Port, string Model)
{
    /// <inheritdoc />
    public override string ToString() =>
        string.IsNullOrWhiteSpace(Model) ? $"{Host}  (port {Port})" : $"{Model}  ·  {Host}";
}

/// <summary>
/// Finds the network printers on the local subnet(s), without any help from
/// the operator - so nobody has to know an IP address just to print.
///
/// Each host is asked whether its raw port is open, and where the printer
/// answers ~!T or ~HI it identifies itself. A host that merely has the port
/// open is offered anyway, because a bare address beats withholding a
/// printer we could not name.
/// </summary>
public static class NetworkScan
{
    /// <summary>The /24 prefixes of every connection that is up and not a loop-back.</summary>
    public static List<string> LocalPrefixes()
    {
        var prefixes = new List<string>();
        try
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are down, and loop-back interfaces, are skipped.
                if (nic.OperationalStatus != OperationalStatus.Up ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                foreach (var addr in nic.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses are kept; IPv6 addresses are ignored.
                    if (addr.Address.AddressFamily != AddressFamily.InterNetwork ||
                        IPAddress.IsLoopback(addr.Address))
                    {
                        continue;
                    }

                    var b = addr.Address.GetAddressBytes();
                    if (b[0] == 169 && b[1] == 254)
                    {
                        continue;   // link-local, no real network behind it
                    }

                    var prefix = $"{b[0]}.{b[1]}.{b[2]}.";
                    // Two addresses on the same /24 give one prefix, so it is scanned once.
                    if (!prefixes.Contains(prefix))
                    {
                        prefixes.Add(prefix);
                    }
                }
            }
        }
        catch
        {
            // No interfaces readable - the scan simply finds nothing.
        }
        return prefixes;
    }

    /// <summary>Scans every host on the local subnet(s) at port <paramref name="port"/>.</summary>
    /// <param name="port">TCP port to probe - 9100 is where raw label printers listen.</param>
    /// <param name="progress">Reports 0–100 as hosts are probed, for a progress bar.</param>
    /// <param name="ct">Cancels the scan.</param>
    /// <param name="timeoutMs">How long to wait at each address - short, because a wait on a refusing host costs minutes across a /24.</param>
    public static async Task<List<FoundPrinter>> FindAsync(
        int port = 9100,
        IProgress<int>? progress = null,
        CancellationToken ct = default,
        int timeoutMs = 400)
    {
        // Each prefix expands to hosts .1 to .254, which leaves out .0 and .255. Two prefixes give
        // 508 addresses, and the machine's own address is among them.
        var hosts = LocalPrefixes().SelectMany(p => Enumerable.Range(1, 254).Select(i => p + i)).ToList();
        var found = new List<FoundPrinter>();
        if (hosts.Count == 0)
        {
            return found;
        }

        var done = 0;
        // With at most 64 probes in flight and a 400 ms timeout, 254 silent hosts take about four
        // rounds, roughly 1.6 s, before any identification time.
        var gate = new SemaphoreSlim(64);       // enough in flight to be quick, not enough to starve the machine
        try
        {
            await Task.WhenAll(hosts.Select(async h =>
            {
                // Cancellation while waiting here throws, and WhenAll passes that exception out of
                // FindAsync.
                await gate.WaitAsync(ct);
                try
                {
                    if (await IsOpenAsync(h, port, timeoutMs, ct))
                    {
                        // Identification runs only after a successful connect, and it opens fresh
                        // connections of its own.
                        var model = await IdentifyAsync(h, port, ct);
                        // The lock is needed because the probe continuations can run at the same
                        // time on pool threads, and List is not thread-safe.
                        lock (found)
                        {
                            found.Add(new FoundPrinter(h, port, model));
                        }
                    }
                }
                finally
                {
                    gate.Release();
                    // Every host counts toward progress, whether or not it answered. The 127th of
                    // 254 hosts reports 127*100/254 = 50.
                    progress?.Report(Interlocked.Increment(ref done) * 100 / hosts.Count);
                }
            }));

            // Sorting by the last octet alone puts .5 before .20, which a string sort would not
            // do. Hosts from different prefixes that share a last octet end up next to each other.
            return found.OrderBy(f => IPAddress.Parse(f.Host).GetAddressBytes()[3]).ToList();
        }
        finally
        {
            gate.Dispose();
        }
    }

    /// <summary>True once a TCP connection opens within the timeout.</summary>
    public static async Task<bool> IsOpenAsync(string host, int port, int timeoutMs, CancellationToken ct = default)
    {
        try
        {
            using var client = new TcpClient();
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The linked source fires on either the caller's token or the timeout. Either way the
            // connect throws, and the catch below turns that into false.
            cts.CancelAfter(timeoutMs);
            await client.ConnectAsync(host, port, cts.Token);
            return client.Connected;
        }
        catch
        {
            // Refused connections, timeouts, bad hosts and caller cancellation all read as closed.
            return false;
        }
    }

    /// <summary>
    /// Asks how the printer names itself - ~!T, then ~HI - and returns the
    /// part that looks like a name; empty when it will not say.
    /// </summary>
    public static async Task<string> IdentifyAsync(string host, int port, CancellationToken ct = default)
    {
        foreach (var query in new[] { "~!T\r\n", "~HI\r\n" })
        {
            // Each query gets its own connection and an 800 ms budget that covers the connect, the
            // write and one read.
            var text = await AskAsync(host, port, System.Text.Encoding.ASCII.GetBytes(query), 800, ct);
            // Only printable ASCII from 0x20 to 0x7E is kept, then surrounding spaces and commas
            // are trimmed.
            var clean = new string(text.Where(ch => ch >= 0x20 && ch < 0x7f).ToArray()).Trim().Trim(',');
            // A reply shorter than two characters counts as no answer, and the next query is
            // tried.
            if (clean.Length >= 2)
            {
                // Names are capped at 40 characters.
                return clean.Length > 40 ? clean[..40] : clean;
            }
        }
        return "";
    }

    private static async Task<string> AskAsync(string host, int port, byte[] query, int timeoutMs, CancellationToken ct)
    {
        try
        {
            using var client = new TcpClient();
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(timeoutMs);
            await client.ConnectAsync(host, port, cts.Token);
            using var stream = client.GetStream();
            await stream.WriteAsync(query, cts.Token);
            var buffer = new byte[256];
            // There is a single read of up to 256 bytes, so a reply that arrives in several pieces
            // yields only its first piece.
            var read = await stream.ReadAsync(buffer, cts.Token);
            return read > 0 ? System.Text.Encoding.ASCII.GetString(buffer, 0, read) : "";
        }
        catch
        {
            return "";
        }
    }
}
