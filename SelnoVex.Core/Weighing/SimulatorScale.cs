/*
 * Fakes a scale in memory so labels can be tried without hardware. Whatever sets the static Load
 * puts weight on the pan and restarts the settling clock. Each Read then sleeps, adds noise that
 * fades over 700 ms, applies this instance's zero offset and tare, and rounds to DivisionG. Zero
 * and Tare read the shared target weight but change only this instance's own offset and tare.
 */
namespace SelnoVex.Core.Weighing;

/// <summary>
/// A pretend scale for trying the feature without one: weight is set from outside,
/// it settles after a short moment, zero and tare behave like a real scale.
/// </summary>
public sealed class SimulatorScale : IScaleDriver, IDisposable
{
    private readonly ScaleSettings _s;
    private readonly Random _rnd = new();

    /// <summary>
    /// These two fields are static, so every simulator instance sees the same pan weight and settle
    /// time.
    /// </summary>
    private static decimal _target;               // grams currently on the pan
    private static DateTime _placed = DateTime.Now;
    private decimal _zeroOffset;
    private decimal _tare;

    public event Action<string>? RawLog;
    public string Description => "Built-in pretend scale";

    public SimulatorScale(ScaleSettings s) => _s = s;

    public static decimal Load { get => _target; set { _target = value; _placed = DateTime.Now; } }

    public void Open() { }

    public ScaleReading? Read()
    {
        // The sleep paces the caller's polling loop like a real port would.
        Thread.Sleep(Math.Max(80, _s.PollMs));
        var age = DateTime.Now - _placed;
        double ms = age.TotalMilliseconds;

        // The noise shrinks linearly to zero over 700 ms. With noise 6 g and division 2 g, the
        // amplitude is max(6, 6) = 6 g, so at 350 ms the reading wanders up to ±3 g. An empty pan
        // never wanders.
        decimal wander = ms < 700 && _target != 0
            ? (decimal)(_rnd.NextDouble() * 2 - 1) * Math.Max(_s.SimulatorNoiseG, _s.DivisionG * 3) * (decimal)(1 - ms / 700)
            : 0;
        decimal gross = _target + wander - _zeroOffset;

        decimal div = Math.Max(0.1m, _s.DivisionG);
        // Rounding goes to the nearest division, and exact halves round away from zero. For
        // example, 717.4 g with a 2 g division is 358.7 divisions, which rounds to 359, giving 718
        // g.
        gross = Math.Round(gross / div, MidpointRounding.AwayFromZero) * div;

        var r = new ScaleReading
        {
            NetG = gross - _tare,
            TareG = _tare,
            Stable = ms >= 700,
            AtZero = gross == 0 && _tare == 0,
            Overload = _s.MaxWeightG > 0 && gross > _s.MaxWeightG + 9 * div,
            Underload = gross < -20 * div,
            Raw = $"pretend {gross:0.#} g" + (ms >= 700 ? " stable" : " moving"),
        };
        RawLog?.Invoke(r.Raw);
        return r;
    }

    public bool CanZero => true;
    public bool CanTare => true;

    public bool Zero(out string? message)
    {
        // Zeroing is refused beyond 4% of capacity. At a 15000 g maximum that limit is 600 g above
        // the current zero.
        if (Math.Abs(_target - _zeroOffset) > 0.04m * Math.Max(1, _s.MaxWeightG))
        { message = "Too much on the pan to zero."; return false; }
        _zeroOffset = _target; _tare = 0; message = null; return true;
    }
    /// <summary>
    /// The tare is taken relative to the current zero. Net then reads about 0 until the load
    /// changes.
    /// </summary>
    public bool Tare(out string? message)       { _tare = _target - _zeroOffset; message = null; return true; }
    public bool ClearTare(out string? message) { _tare = 0; message = null; return true; }
    public bool SetUnitPrice(decimal pricePerKg, out string? message)
    { message = "The pretend scale does not compute prices."; return false; }

    public void Dispose() { }
}
