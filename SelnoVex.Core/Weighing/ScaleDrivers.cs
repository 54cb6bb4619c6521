/*
 * Builds the right driver for a settings object and lists the serial ports a scale could be on.
 * Create checks only Protocol. Every protocol except the pretend scale and the vendor DLL falls
 * through to the serial driver.
 */
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace SelnoVex.Core.Weighing;

public static class ScaleDrivers
{
    public static IScaleDriver Create(ScaleSettings s) => s.Protocol switch
    {
        ScaleProtocol.Simulator  => new SimulatorScale(s),
        ScaleProtocol.LongflyDll => new LongflyDllScale(s),
        _                        => new SerialScale(s),
    };

    /// <summary>COM port names, shortest first (USB / Bluetooth scales show up as virtual ports).</summary>
    public static string[] PortNames()
    {
        try
        {
            // Duplicate names are dropped. Sorting by length first keeps numeric order for names
            // of the same form.
            return SerialPort.GetPortNames()
                             .Distinct()
                             .OrderBy(p => p.Length)          // COM3 before COM12
                             .ThenBy(p => p)
                             .ToArray();
        }
        catch { return []; }
    }

    /// <summary>
    /// Only the digits are kept, so "COM12" gives 12. A port with no digits, or too many to fit in
    /// an int, gives 3.
    /// </summary>
    internal static int ComNumber(string port)
        => int.TryParse(new string((port ?? "").Where(char.IsDigit).ToArray()), out int n) ? n : 3;
}
