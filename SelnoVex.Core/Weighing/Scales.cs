/*
 * Runs a background thread that opens a scale driver, then repeatedly runs any queued commands,
 * takes one reading and publishes the resulting ScaleStatus. Evaluate turns each raw reading into
 * a net weight after software tare, a stability verdict and an armed flag. Zero, tare, preset
 * tare, clear tare and unit-price requests are queued from any thread and executed on the scale
 * thread before its next read. Disarm is called after a print, and Evaluate re-arms once the pan
 * is back near zero or, in Prepack mode, once the stable weight has moved from the printed one. On
 * any exception the loop disposes the driver, reports the scale as disconnected, waits about three
 * seconds and reconnects.
 */
using System.IO.Ports;
using SelnoVex.Core.Data;

namespace SelnoVex.Core.Weighing
{
    /// <summary>One reading from the scale.</summary>
    public sealed record ScaleStatus
    {
        public bool Connected { get; init; }
        public string Error { get; init; }
        public decimal NetG { get; init; }
        public decimal TareG { get; init; }
        public bool Stable { get; init; }
        public bool AtZero { get; init; }
        public bool Overload { get; init; }
        public bool Underload { get; init; }
        public bool UnderMin { get; init; }
        /// <summary>
        /// Net is true whenever any tare is held, hardware or software, since Evaluate folds both
        /// into TareG. Armed copies the service's re-arm flag as it stood at this reading.
        /// </summary>
        public bool Net => TareG != 0; public bool Armed { get; init; }
        public decimal? ScaleUnitPrice { get; init; }
        public decimal? ScaleTotalPrice { get; init; }
        public string Message { get; init; }
        /// <summary>
        /// Every fault flag must be clear, so an unstable reading, one below the minimum weight or
        /// one carrying any driver message is not weighable.
        /// </summary>
        public bool Weighable => Connected && Error == null && Stable && !Overload && !Underload && !UnderMin && Message == null;
    }

    /// <summary>
    /// Drives the scale driver and turns raw readings into what the cashier sees: a stable net
    /// weight, an auto-tare toggle, a software tare where the hardware has none, and the current
    /// price pushed down when the scale fronts the shop.
    /// </summary>
    public sealed class ScaleService : IDisposable
    {
        public ScaleStatus Status { get; private set; } = new();
        /// <summary>
        /// Publish is only called from Loop, so handlers run on the background scale thread.
        /// </summary>
        public event Action<ScaleStatus> StatusChanged;
        public event Action<string> RawLog;

        /// <summary>
        /// Guards creation and disposal of _driver between Loop and Stop.
        /// </summary>
        private readonly object _lock = new();
        private IScaleDriver _driver;
        private ScaleSettings _settings = new();
        private volatile Thread _thread;
        /// <summary>
        /// Volatile so that the false written by Stop is seen by the running loop.
        /// </summary>
        private volatile bool _run;

        // software tare and auto-tare
        private decimal _softTare;
        /// <summary>
        /// Gross weight captured by Disarm, used by the Prepack re-arm test.
        /// </summary>
        private decimal? _lastPrintedG;
        private decimal _lastGross;

        /// <summary>
        /// Commands run on the scale thread, in the order they were queued; the queue is locked on
        /// itself.
        /// </summary>
        private readonly Queue<Action<IScaleDriver>> _commands = new();
        /// <summary>
        /// Recent (time, gross) pairs used for the stability window.
        /// </summary>
        private readonly List<(DateTime t, decimal g)> _history = new();
        private bool _armed = true;

        public ScaleSettings Settings => _settings;
        public string Description => _driver?.Description ?? "No scale";
        public bool UsesSoftwareTare => _driver != null && !_driver.CanTare;

        public void Start(ScaleSettings settings)
        {
            // Stopping first leaves only one loop thread running and releases the previous driver.
            Stop();
            _settings = settings.Clone();
            // Each new connection starts with no software tare and armed.
            _softTare = 0;
            _armed = true;
            _run = true;
            _thread = new Thread(Loop) { IsBackground = true, Name = "Scale" };
            _thread.Start();
        }

        // Apply changed settings to the running scale without reconnecting.
        internal void UseSettings(ScaleSettings s)
        {
            // Evaluate reads _settings on every reading, so thresholds change at the next reading;
            // the driver itself is only created from the settings when Loop connects.
            _settings = s.Clone();
        }

        public void Stop()
        {
            _run = false;
            var t = _thread;
            _thread = null;
            // The join waits at most 1.5 s and is skipped when Stop runs on the scale thread
            // itself, which could not join itself.
            if (t != null && t != Thread.CurrentThread) t.Join(1500);
            lock (_lock)
            {
                // Disposal errors are swallowed so Stop always finishes.
                try { _driver?.Dispose(); } catch { }
                _driver = null;
            }
            // Set directly, so StatusChanged is not raised for the stop.
            Status = new ScaleStatus { Connected = false, Error = "Scale stopped" };
        }

        public void Dispose() => Stop();

        private void Loop()
        {
            var me = Thread.CurrentThread;
            while (_run && _thread == me)
            {
                try
                {
                    lock (_lock)
                    {
                        _driver = ScaleDrivers.Create(_settings);
                        _driver.RawLog += s => RawLog?.Invoke(s);
                        _driver.Open();
                    }
                    Publish(new ScaleStatus { Connected = true, Message = "Waiting for the scale…" });
                    var lastData = DateTime.Now;
                    while (_run && _thread == me)
                    {
                        Action<IScaleDriver>[] cmds;
                        // The queue is copied and cleared under the lock so callers can keep
                        // enqueuing while the commands run.
                        lock (_commands) { cmds = _commands.ToArray(); _commands.Clear(); }
                        // A failing command is reported through Notice and does not stop the ones
                        // after it.
                        foreach (var c in cmds) { try { c(_driver); } catch (Exception e) { Notice?.Invoke(e.Message); } }

                        var r = _driver.Read();
                        if (r == null)
                        {
                            // A null reading means nothing arrived this turn. After 3 s of silence
                            // the error is published but Connected stays true and reading carries
                            // on.
                            if ((DateTime.Now - lastData).TotalSeconds > 3)
                                Publish(Status with { Connected = true, Stable = false,
                                    Error = "No data from the scale — check the cable, port and protocol in Settings → Scales." });
                            continue;
                        }
                        lastData = DateTime.Now;
                        Publish(Evaluate(r));
                    }
                }
                catch (Exception ex)
                {
                    if (_thread != me) break;
                    Publish(new ScaleStatus { Connected = false, Error = ex.Message });
                    lock (_lock) { try { _driver?.Dispose(); } catch { } _driver = null; }
                    // Waits up to 3 s in 100 ms steps so a Stop during the wait is noticed
                    // quickly.
                    for (int i = 0; i < 30 && _run; i++) Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Decide stability and armed state.
        /// </summary>
        internal ScaleStatus Evaluate(ScaleReading r)
        {
            var now = r.Time;
            // Floored at 0.1 g so a zero division setting cannot collapse the stability and
            // threshold bands to nothing.
            decimal div = Math.Max(0.1m, _settings.DivisionG);
            decimal net = r.NetG - _softTare;

            // ---- stability: gross holds within the hysteresis band for the dwell time ----
            _history.Add((now, r.GrossG));
            // Keeps three dwell times of history, at least 600 ms; with StableMs 500, readings
            // older than 1500 ms are dropped.
            _history.RemoveAll(h => (now - h.t).TotalMilliseconds > Math.Max(_settings.StableMs, 200) * 3);

            bool stable;
            // Needs at least two readings and history covering 90% of the dwell time, so the first
            // reading after connecting is never stable.
            if (_history.Count >= 2 && (now - _history[0].t).TotalMilliseconds >= _settings.StableMs * 0.9)
            {
                var recent = _history.Where(h => (now - h.t).TotalMilliseconds <= _settings.StableMs)
                                     .Select(h => h.g).DefaultIfEmpty(r.GrossG);
                var span = recent.Aggregate((min: decimal.MaxValue, max: decimal.MinValue),
                    (a, g) => (Math.Min(a.min, g), Math.Max(a.max, g)));
                // Stable when gross spread over the last StableMs is within one division. With div
                // 2, readings 500, 501 and 502 span 2 and pass, while 503 would fail.
                stable = span.max - span.min <= div;
            }
            else stable = false;

            // A scale that reports its own stability overrides ours.
            bool isStable = r.HasStableFlag ? r.Stable : stable;

            // ---- auto-tare: re-arm when the scale is clearly back at zero ----
            _lastGross = r.GrossG;
            // Re-arms near zero gross. With div 2 and MinWeightG 40, any gross within ±20 g
            // counts.
            if (Math.Abs(r.GrossG) <= Math.Max(div * 2, _settings.MinWeightG / 2) || r.AtZero)
                _armed = true;
            // Prepack mode keeps one whole animal weighed in sight — it's not a press-pack-press
            // process — so re-arm once the weight has clearly changed (a new animal is on), even
            // if the pan never drops to zero between them.
            else if (Prepack && isStable && _lastPrintedG != null
                && Math.Abs(r.GrossG - _lastPrintedG.Value) >= Math.Max(div * 3m, 5m))
                _armed = true;

            // Compared against net after software tare.
            bool under = net < _settings.MinWeightG;

            return new ScaleStatus
            {
                Connected = true,
                NetG = net,
                TareG = r.TareG + _softTare,
                Stable = isStable && r.Valid,
                AtZero = r.AtZero && _softTare == 0,
                Overload = r.Overload || (_settings.MaxWeightG > 0 && r.GrossG > _settings.MaxWeightG + 9 * div),
                Underload = r.Underload,
                UnderMin = under,
                Armed = _armed,
                Message = r.Message,
                ScaleUnitPrice = r.ScaleUnitPrice,
                ScaleTotalPrice = r.ScaleTotalPrice
            };
        }

        private void Publish(ScaleStatus s)
        {
            Status = s;
            StatusChanged?.Invoke(s);
        }

        /// <summary>
        /// Tell the service a pack has just been printed, so it waits for the pan to empty before
        /// the next print is allowed.
        /// </summary>
        public void Disarm()
        {
            _armed = false;
            _lastPrintedG = _lastGross;
            // Updates Status without raising StatusChanged. The next reading re-evaluates armed
            // from _armed.
            Status = Status with { Armed = false };
        }

        /// <summary>
        /// Prepack mode: a whole animal sits on the pan, so the pan never comes back to zero
        /// between prints. Instead <see cref="Evaluate"/> re-arms once the stable weight has
        /// clearly *changed* from the last print.
        /// </summary>
        public bool Prepack { get; set; }

        // ---------------- commands ----------------

        private void Queue(Action<IScaleDriver> a) { lock (_commands) _commands.Enqueue(a); }

        public void Zero()
        {
            Queue(d =>
            {
                // Zeroing also drops any software tare.
                _softTare = 0;
                if (!d.Zero(out var notice)) Notice?.Invoke(notice);
            });
        }

        public void Tare()
        {
            Queue(d =>
            {
                if (d.CanTare) { if (!d.Tare(out var notice)) Notice?.Invoke(notice); }
                else _softTare += Status.NetG;   // carry the current value forward as tare
            });
        }

        public void PresetTare(decimal grams)
        {
            Queue(d =>
            {
                // Clears the hardware tare so the preset is not added on top of it.
                if (d.CanTare) d.ClearTare(out _);
                _softTare = grams;
            });
        }

        public void ClearTare()
        {
            Queue(d =>
            {
                _softTare = 0;
                if (d.CanTare) d.ClearTare(out _);
            });
        }

        public event Action<string> Notice;

        /// <summary>
        /// Push the current £/kg down to the scale so its own display shows the price and weight.
        /// Returns false with a reason if the driver can't, or the scale refuses.
        /// </summary>
        public Task<(bool ok, string message)> SetUnitPriceAsync(decimal perKg)
        {
            // The task completes only when the scale thread runs the queued command; a driver
            // that throws completes it with false.
            var tcs = new TaskCompletionSource<(bool, string)>();
            Queue(d =>
            {
                try
                {
                    bool ok = d.SetUnitPrice(perKg, out string err);
                    tcs.TrySetResult((ok, err));
                }
                catch (Exception e) { tcs.TrySetResult((false, e.Message)); }
            });
            return tcs.Task;
        }

        public decimal SoftTareG => _softTare;
    }
}
