/*
 * Talks to a scale over a COM port, using a parser chosen from the protocol. Open must come first;
 * Read, the commands and SetUnitPrice all use the open port. Read can work in two ways. In request
 * mode it sends the parser's request and stops at the first decoded reading. In streaming mode it
 * listens for the whole time budget and keeps the last reading. Every byte sent or received goes
 * to RawLog, shown through EscapeText.
 */
using System.Diagnostics;
using System.IO.Ports;

namespace SelnoVex.Core.Weighing;

/// <summary>
/// A scale reached through a serial port — a classic RS-232 one through a USB / Bluetooth
/// virtual port, or a modern one that already presents itself as a USB serial device.
/// Either way it is an ordinary COM port that is opened, written to and read, so a
/// COM-port scale does not need a driver at all: the protocol carried over the wire
/// (<see cref="ScaleSettings.Protocol"/>) does the work.
/// </summary>
public sealed class SerialScale : IScaleDriver, IDisposable
{
    private readonly ScaleSettings _s;
    private readonly IScaleParser _parser;
    private SerialPort? _port;
    /// <summary>
    /// One receive buffer is reused for every read. Read never takes more than 1024 bytes per pass.
    /// </summary>
    private readonly byte[] _rx = new byte[1024];

    public event Action<string>? RawLog;

    public string Description => $"{ScaleSettings.ProtocolName(_s.Protocol)} on {_s.Port} at {_s.Baud} baud";

    public SerialScale(ScaleSettings s)
    {
        _s = s;
        _parser = ScaleParsers.Create(s);
    }

    public void Open()
    {
        // DTR and RTS are raised because handshaking is off. A stop-bits setting of anything but 2
        // means one stop bit.
        _port = new SerialPort(_s.Port, _s.Baud, (Parity)_s.Parity, _s.DataBits,
                               _s.StopBits == 2 ? StopBits.Two : StopBits.One)
        {
            ReadTimeout = 50, WriteTimeout = 500,
            DtrEnable = true, RtsEnable = true, Handshake = Handshake.None,
        };
        // Port errors are turned into IOExceptions with messages a user can act on.
        try { _port.Open(); }
        catch (UnauthorizedAccessException)
        { throw new IOException(_s.Port + " is in use by another program (only one program can use a COM port at a time). Close the EPOS or scale software that has it open."); }
        catch (FileNotFoundException)
        { throw new IOException(_s.Port + " was not found. Check the cable and the port in Settings → Scales."); }
        // Stale bytes are cleared so the first Read does not decode old data.
        _port.DiscardInBuffer();
    }

    public ScaleReading? Read()
    {
        if (_port == null || !_port.IsOpen) throw new IOException("The scale port is not open.");

        // A null Request means the scale streams readings on its own, so nothing is sent and old
        // bytes are not cleared.
        byte[]? request = _parser.Request;
        if (request != null)
        {
            _port.DiscardInBuffer();
            Send(request);
        }

        ScaleReading? reading = null;
        var sw = Stopwatch.StartNew();
        // With PollMs 150, both modes wait up to 150 ms. With PollMs 40, a request waits 120 ms
        // and streaming waits 60 ms.
        int budget = request != null ? Math.Max(120, _s.PollMs) : Math.Max(60, _s.PollMs);

        while (sw.ElapsedMilliseconds < budget)
        {
            int got;
            // Reading only what BytesToRead reports keeps Read from blocking for long. The 50 ms
            // ReadTimeout still covers a race where bytes are taken elsewhere.
            try { got = _port.BytesToRead > 0 ? _port.Read(_rx, 0, Math.Min(_rx.Length, _port.BytesToRead)) : 0; }
            catch (TimeoutException) { got = 0; }

            if (got > 0)
            {
                RawLog?.Invoke("← " + EscapeText.Show(_rx.AsSpan(0, got)));
                // A chunk can finish several frames. Later ones overwrite earlier ones, so the
                // newest reading wins.
                foreach (var r in _parser.Feed(_rx.AsSpan(0, got))) reading = r;
                if (reading != null && request != null) break;   // got the answer to this request
            }
            else Thread.Sleep(15);
        }
        // The result is null when no complete frame arrived within the budget.
        return reading;
    }

    private void Send(byte[] data)
    {
        RawLog?.Invoke("→ " + EscapeText.Show(data));
        _port!.Write(data, 0, data.Length);
    }

    // ---- commands -------------------------------------------------------------
    public bool CanZero => _parser.ZeroCommand != null;
    public bool CanTare => _parser.TareCommand != null;

    public bool Zero(out string? message) => Command(_parser.ZeroCommand, "zero", out message);
    public bool Tare(out string? message) => Command(_parser.TareCommand, "tare", out message);
    public bool ClearTare(out string? message) => Command(_parser.ClearTareCommand, "clear tare", out message);

    /// <summary>
    /// A null command is a protocol limit, not an error. Write failures come back as the
    /// exception's message instead of being thrown.
    /// </summary>
    private bool Command(byte[]? cmd, string what, out string? message)
    {
        if (cmd == null)
        { message = "This scale protocol has no " + what + " command — use the button on the scale."; return false; }
        try { Send(cmd); message = null; return true; }
        catch (Exception e) { message = e.Message; return false; }
    }

    /// <summary>Only the Dialog 06 protocol has a price record to send.</summary>
    public bool SetUnitPrice(decimal pricePerKg, out string? message)
    {
        // Only the Dialog 06 parser can build and acknowledge a price record.
        if (_parser is not Dialog06Parser dlg)
        { message = "This scale does not compute prices."; return false; }

        try
        {
            // Old input and the last answer are cleared so that any acknowledgement seen afterwards
            // belongs to this price.
            _port!.DiscardInBuffer();
            dlg.LastAck = null;
            Send(Dialog06Parser.UnitPriceRecord(pricePerKg));

            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 600)
            {
                if (_port.BytesToRead > 0)
                {
                    int got = _port.Read(_rx, 0, Math.Min(_rx.Length, _port.BytesToRead));
                    RawLog?.Invoke("← " + EscapeText.Show(_rx.AsSpan(0, got)));
                    // Readings in the reply are thrown away. Feeding the parser only serves to
                    // update LastAck.
                    foreach (var _ in dlg.Feed(_rx.AsSpan(0, got))) { }
                    if (dlg.LastAck.HasValue) break;
                }
                Thread.Sleep(10);
            }

            // LastAck true means accepted and false means refused. Null means no reply came within
            // 600 ms.
            if (dlg.LastAck != true)
            { message = dlg.LastAck == false ? "The scale refused the unit price." : "The scale did not answer the unit price."; return false; }
            message = null; return true;
        }
        catch (Exception e) { message = e.Message; return false; }
    }

    /// <summary>
    /// Dispose can be called more than once. A failing Close still lets the port be disposed and
    /// cleared.
    /// </summary>
    public void Dispose()
    {
        try { _port?.Close(); } catch { }
        _port?.Dispose();
        _port = null;
    }
}
