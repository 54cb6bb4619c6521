/*
 * Drives one scale model through a 32-bit vendor DLL called by P/Invoke. Open checks the process
 * bitness and baud rate, then finds a port number the DLL accepts by starting it and probing
 * reads. It then sets the optional shake grade. Read, Zero, Tare and ClearTare each make one DLL
 * call. Only a return of 0xF0 counts as success for the commands. Read hands its return code and
 * buffer to LongflyDllReading to decode.
 */
using System.Runtime.InteropServices;

namespace SelnoVex.Core.Weighing;

/// <summary>
/// The Longfly scale driven through the vendor's own <c>lf_pos_dll.dll</c>.
/// The DLL is 32-bit.
/// </summary>
public sealed class LongflyDllScale : IScaleDriver, IDisposable
{
    private const string Dll = "lf_pos_dll.dll";

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    private static extern int init_escale(int port, int baud);

    [DllImport(Dll, EntryPoint = "read_standard_stdcall", CallingConvention = CallingConvention.StdCall)]
    private static extern int read_standard(byte[] buf);

    [DllImport(Dll, EntryPoint = "send_zero_stdcall", CallingConvention = CallingConvention.StdCall)]
    private static extern int send_zero();

    [DllImport(Dll, EntryPoint = "send_tare_stdcall", CallingConvention = CallingConvention.StdCall)]
    private static extern int send_tare(byte[] buf);

    [DllImport(Dll, EntryPoint = "clear_tare_stdcall", CallingConvention = CallingConvention.StdCall)]
    private static extern int clear_tare(byte[] buf);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    private static extern int setshakeGrade(int grade);

    private readonly ScaleSettings _s;
    /// <summary>
    /// This holds the port-number offset that worked during Open. It is used only to log the
    /// connected port.
    /// </summary>
    private int _offsetInUse;

    public event Action<string>? RawLog;
    public string Description => $"Longfly (vendor driver) on {_s.Port} at {_s.Baud} baud";

    public LongflyDllScale(ScaleSettings s) => _s = s;

    public void Open()
    {
        // A 64-bit process cannot load a 32-bit DLL, so this fails early with a clear message.
        if (Environment.Is64BitProcess)
            throw new InvalidOperationException("The Longfly driver (" + Dll + ") is 32-bit. "
                + "Use the 32-bit build of SelnoVex Designer Pro, or choose \"Longfly — direct serial\".");

        int com = ScaleDrivers.ComNumber(_s.Port);
        // Any other baud rate is refused before the DLL is called.
        if (_s.Baud is not (9600 or 19200 or 38400 or 57600 or 115200))
            throw new InvalidOperationException("The Longfly driver only works at 9600, 19200, 38400, 57600 or 115200 baud (normally 115200).");

        // The vendor demo passes the COM port *number minus one* ("COM1" → 0,
        // "COM2" → 1): in their numbering COM1 is port 0. COM3 is therefore 2.
        // Which of the two a given build expects is not documented, so try both.
        int[] offsets = _s.LongflyPortOffset >= 0 ? [_s.LongflyPortOffset] : [0, 1];
        Exception? last = null;
        bool opened = false;

        // Each offset gets its own init and probe. A failure moves on to the next offset, and the
        // last exception is kept as the inner error.
        foreach (int offset in offsets)
        {
            try
            {
                // For "COM3" the first try passes 3 and the second passes 2.
                int rc = init_escale(com - offset, _s.Baud);
                RawLog?.Invoke($"init_escale({com - offset}, {_s.Baud}) = 0x{rc:X2}");
                // An init result other than 0xF0 skips probing and moves to the next offset.
                if (rc != 0xF0) continue;

                var probe = new byte[32];
                // Up to six probe reads, 120 ms apart, give the scale about 0.7 s to answer.
                for (int i = 0; i < 6; i++)
                {
                    int r = read_standard(probe);
                    // The port counts as working on 0xF0, on -2, or on -1 when the buffer's second
                    // byte is not zero. Any other result is retried.
                    if (r == 0xF0 || r == -2 || (r == -1 && probe[1] != 0))
                    {
                        _offsetInUse = offset;
                        opened = true;
                        break;
                    }
                    Thread.Sleep(120);
                }
            }
            catch (DllNotFoundException e)
            { throw new FileNotFoundException(Dll + " was not found next to SelnoVexPro.exe. Copy it from the Longfly SDK.", e); }
            catch (BadImageFormatException e)
            { throw new InvalidOperationException(Dll + " does not match this build (32/64-bit).", e); }
            catch (Exception e) { last = e; }

            // The loop stops at the first offset that answered, so a second init is not tried.
            if (opened) break;
        }
        if (!opened)
            throw new IOException($"The Longfly scale did not answer on {_s.Port} at {_s.Baud} baud. "
                + "Check the cable, the COM port in Device Manager and that no other program is using it.", last);

        // Out-of-range grades, including the default -1, leave the DLL's own setting alone.
        if (_s.LongflyShakeGrade is >= 0 and <= 7) setshakeGrade(_s.LongflyShakeGrade);
        RawLog?.Invoke($"Connected (port number {com - _offsetInUse} passed to the driver)");
    }

    public ScaleReading? Read()
    {
        // A new 32-byte buffer is used on every call, so no earlier reading can leak into this
        // one.
        var buf = new byte[32];
        int rc = read_standard(buf);
        var r = LongflyDllReading.Decode(rc, buf);
        RawLog?.Invoke(r.Raw);
        return r;
    }

    public bool CanZero => true;
    public bool CanTare => true;

    public bool Zero(out string? message)
    {
        int rc = send_zero();
        message = rc == 0xF0 ? null : "The scale could not zero — take everything off the pan.";
        return message == null;
    }
    public bool Tare(out string? message)
    {
        // The DLL is given a blank 16-byte buffer. Only its return code is checked.
        int rc = send_tare(new byte[16]);
        message = rc == 0xF0 ? null : "The scale could not tare (a tare may already be set — clear it first).";
        return message == null;
    }
    public bool ClearTare(out string? message)
    {
        int rc = clear_tare(new byte[16]);
        message = rc == 0xF0 ? null : "The scale could not clear the tare.";
        return message == null;
    }
    public bool SetUnitPrice(decimal pricePerKg, out string? message)
    {
        message = "This scale does not compute prices."; return false;
    }

    /// <summary>
    /// Dispose does nothing here, because no DLL close call is made.
    /// </summary>
    public void Dispose() { }
}
