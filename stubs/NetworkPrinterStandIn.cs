/*
 * STAND-IN for a network label printer (raw port, normally 9100). It is not a printer: it accepts
 * each connection PrinterTransport makes, keeps the bytes sent and saves every job to a file, so a
 * print ends in bytes that can be read. It answers no status query.
 */
using System.Net;
using System.Net.Sockets;

namespace SelnoVex.Stubs;

public sealed class NetworkPrinterStandIn : IDisposable
{
    private readonly TcpListener _listener;
    private readonly string _folder;
    private int _jobs;

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public List<string> Saved { get; } = [];

    /// <summary>Listens on this machine only; port 0 takes any free port.</summary>
    public NetworkPrinterStandIn(string folder, int port = 0)
    {
        _folder = folder;
        Directory.CreateDirectory(folder);
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoop();
    }

    private async Task AcceptLoop()
    {
        try
        {
            while (true)
            {
                using var client = await _listener.AcceptTcpClientAsync();
                var ms = new MemoryStream();
                await client.GetStream().CopyToAsync(ms);
                var file = Path.Combine(_folder, $"job{Interlocked.Increment(ref _jobs):000}.prn");
                await File.WriteAllBytesAsync(file, ms.ToArray());
                lock (Saved) Saved.Add(file);
            }
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    /// <summary>Waits until <paramref name="count"/> jobs are saved, or the time runs out.</summary>
    public bool WaitFor(int count, int timeoutMs = 5000)
    {
        var end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (DateTime.Now < end) { lock (Saved) if (Saved.Count >= count) return true; Thread.Sleep(20); }
        return false;
    }

    public void Dispose() => _listener.Stop();
}
