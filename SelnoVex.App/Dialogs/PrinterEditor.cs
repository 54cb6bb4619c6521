/*
 * Builds a printer-settings form over a JSON round-tripped copy of the given profile, so every
 * edit lands on the copy and reaches the caller only after the form is confirmed. Field
 * descriptors pair each label with getter and setter closures over that copy or over a separate
 * test-label size. Extra buttons check the settings with Require, then send a job or ask for the
 * printer's status while a nested dispatcher frame waits for the task. On confirm, the copy takes
 * the original id, calls RememberOnRoll and is saved through AppServices.Db, and the resulting id
 * is written back to the caller's profile.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using SelnoVex.App.Designer;
using SelnoVex.App.Printing;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Dialogs;

/// <summary>Edits a printer profile.</summary>
public static class PrinterEditor
{
    /// <summary>
    /// Returns false on cancel, without changing profile itself. Returns true after saving the
    /// edited copy.
    /// </summary>
    public static bool Edit(Window owner, PrinterProfile profile)
    {
        // Serializing and deserializing gives an independent copy, so fields and buttons change p
        // and a cancelled form simply drops it. The null-forgiving operator assumes a serialized
        // object never reads back as null.
        var p = JsonSerializer.Deserialize<PrinterProfile>(JsonSerializer.Serialize(profile))!;
        // Test jobs use the size of the roll loaded now, or a default size when none is set.
        var roll = p.CurrentRoll;
        // The test size is its own object, so the two "Test label size" fields change only it and
        // never the roll or the saved profile. For example, with no roll loaded the test jobs use
        // 50 x 30 mm with a 2 mm gap.
        var testStock = roll is null
            ? new LabelStock { WidthMm = 50, HeightMm = 30, GapMm = 2 }
            : new LabelStock { WidthMm = roll.WidthMm, HeightMm = roll.HeightMm, GapMm = roll.GapMm };

        // The "rolls" Help text is built once here, so it names the roll loaded when the dialog
        // opened, even if the Label rolls button changes it. In "tw" and "th" the three numbers
        // pick the double overload of N: step 1, then min and max.
        var fields = new List<FieldDesc>
        {
            T("name", "Printer", "Name", () => p.Name, v => p.Name = v, "A name staff will recognise, e.g. \"Shop floor printer\"."),
            E<PrinterConnection>("conn", "Printer", "Connected by", () => p.Connection, v => p.Connection = v,
                "USB (raw): fastest, sends printer commands (TSPL/ZPL) straight to a USB printer. Windows driver: prints through the printer's own driver at exactly the label size (works with any printer). Network: by IP address. File: saves the commands."),
            T("win", "Printer", "Windows printer (USB)", () => p.WindowsPrinterName, v => p.WindowsPrinterName = v,
                "Pick the printer as named in Windows. Used for USB (raw) and Windows driver.",
                () => PrinterTransport.ListWindowsPrinters()),
            T("host", "Printer", "IP address (network)", () => p.Host, v => p.Host = v, "Print a self-test page on the printer to see its IP address."),
            N("port", "Printer", "Port (network)", () => p.Port, v => p.Port = v, 1, 65535, help: "Almost always 9100."),
            T("file", "Printer", "File path (file)", () => p.FilePath, v => p.FilePath = v),
            E<PrinterLanguage>("lang", "Printer", "Printer language", () => p.Language, v => p.Language = v,
                "Most thermal label printers use TSPL. Choose ZPL only if the printer is set to Zebra emulation, and CPCL for mobile (belt and handheld) printers such as the ZQ series."),
            N("dpi", "Printer", "Resolution (dpi)", () => p.Dpi, v => p.Dpi = v, 150, 600, "203 for most label printers, 300 for high-resolution models (see the printer's specification)."),

            N("dark", "Print quality", "Darkness (1-15)", () => p.Darkness, v => p.Darkness = v, 1, 15, "Raise it if print is faint; lower it if barcodes bleed."),
            N("speed", "Print quality", "Speed (inches/second)", () => p.SpeedIps, v => p.SpeedIps = v, 1, 12, help: "Slower gives sharper barcodes."),
            E<MediaSensing>("media", "Labels", "Label type", () => p.Media, v => p.Media = v,
                "Gap: labels with gaps between them. Black mark: printed marks on the back. Continuous: receipt-style roll."),
            N("ox", "Labels", "Move print right (mm)", () => p.OffsetXmm, v => p.OffsetXmm = v, 0.1, -20, 20, "Use minus to move left. Adjust after a test print."),
            N("oy", "Labels", "Move print down (mm)", () => p.OffsetYmm, v => p.OffsetYmm = v, 0.1, -20, 20, "Use minus to move up."),
            new FieldDesc { Key = "rot", Group = "Labels", Label = "Print upside down", Type = typeof(bool),
                Get = () => p.Rotate180, Set = v => p.Rotate180 = (bool)v! },
            new FieldDesc { Key = "inv", Group = "Labels", Label = "Invert bitmap (if labels print as a black block)", Type = typeof(bool),
                Get = () => p.InvertBitmap, Set = v => p.InvertBitmap = (bool)v! },
            new FieldDesc { Key = "def", Group = "Labels", Label = "Use as the default printer", Type = typeof(bool),
                Get = () => p.IsDefault, Set = v => p.IsDefault = (bool)v! },
            new FieldDesc { Key = "status", Group = "Labels", Label = "Check the printer is ready before printing", Type = typeof(bool),
                Get = () => p.CheckStatus, Set = v => p.CheckStatus = (bool)v!,
                Help = "Asks the printer about paper, lid and pause before each job and tells staff what to fix. Turn off if a printer gives false alarms." },
            new FieldDesc { Key = "rolls", Group = "Labels", Label = "Label rolls…",
                Help = (p.CurrentRoll is { } cur ? $"Loaded now: {cur} ({cur.SizeText})." : "No roll set.")
                       + " Save each kind of roll you use with its darkness and alignment, and get a warning when a label does not match the roll.",
                Click = () => RollsWindow.Manage(owner, p, null, false), HelpBelow = true },
            N("tw", "Test label size", "Width (mm)", () => testStock.WidthMm, v => testStock.WidthMm = v, 1, 10, 200),
            N("th", "Test label size", "Height (mm)", () => testStock.HeightMm, v => testStock.HeightMm = v, 1, 10, 300),
        };

        // Starts the send and pushes a nested DispatcherFrame, which keeps the message loop
        // running until the task finishes and the continuation clears Continue.
        void SendTest(byte[] data, string what)
        {
            // Blocking send so the designer shows the result there and then.
            var send = PrinterTransport.SendAsync(p, data, "SelnoVex Designer Pro " + what);
            var frame = new DispatcherFrame();
            // The continuation runs on the thread pool, so ending the frame does not need the
            // dispatcher to be free.
            send.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
            Dispatcher.PushFrame(frame);
            // Rethrows the innermost error instead of an AggregateException. The toast appears
            // only when the send did not fault.
            if (send.IsFaulted) throw send.Exception!.GetBaseException();
            MainWindow.Toast(what + " sent to " + p.Name);
        }

        // Returns the first missing value as a message, or null when the settings are usable. It
        // serves as the form's validator and runs again before each button. Only the field for the
        // chosen connection is checked: Network with a blank Host gives "Enter the printer's IP
        // address." even when no Windows printer is set.
        string? Require()
        {
            if (string.IsNullOrWhiteSpace(p.Name)) return "Give the printer a name.";
            if ((p.Connection == PrinterConnection.UsbRaw || p.Connection == PrinterConnection.WindowsDriver)
                && string.IsNullOrWhiteSpace(p.WindowsPrinterName)) return "Choose the Windows printer.";
            if (p.Connection == PrinterConnection.Network && string.IsNullOrWhiteSpace(p.Host)) return "Enter the printer's IP address.";
            if (p.Connection == PrinterConnection.File && string.IsNullOrWhiteSpace(p.FilePath)) return "Enter a file path.";
            return null;
        }

        // They work on the displayed settings, so change a value without saving to try it out.
        var extra = new (string, Action)[]
        {
            ("Print test label", () =>
            {
                // Throwing stops the action before any commands are encoded or sent.
                var m = Require(); if (m is not null) throw new InvalidOperationException(m);
                SendTest(PrinterEncoders.TestLabel(p, testStock), "Test label");
            }),
            ("Measure labels", () =>
            {
                var m = Require(); if (m is not null) throw new InvalidOperationException(m);
                SendTest(PrinterEncoders.Calibrate(p, testStock), "Calibration");
            }),
            ("Alignment label", () =>
            {
                var m = Require(); if (m is not null) throw new InvalidOperationException(m);
                SendTest(PrinterEncoders.AlignmentJob(p, testStock), "Alignment label");
            }),
            ("Check status", () =>
            {
                var m = Require(); if (m is not null) throw new InvalidOperationException(m);
                // Uses a default cancellation token, so the check runs until the status service
                // finishes it.
                var check = PrinterStatusService.CheckAsync(p, default, log: true);
                var f = new DispatcherFrame();
                check.ContinueWith(_ => f.Continue = false, TaskScheduler.Default);
                Dispatcher.PushFrame(f);
                // The frame has ended, so the task is complete here. If the check faulted, reading
                // Result throws an AggregateException.
                var st = check.Result;
                // There are three outcomes: Ready, Unknown (shown with Detail and a note that
                // printing still works), or any other state (shown with Message).
                string msg = st.State == PrinterState.Ready ? p.Name + " is ready."
                           : st.State == PrinterState.Unknown ? p.Name + " did not report its status (" + st.Detail + "). Printing still works; problems will show on the printer's light."
                           : p.Name + ": " + st.Message;
                ChoiceDialog.Show(owner, "Printer status", msg, new[] { "OK" });
            }),
            ("Feed", () =>
            {
                var m = Require(); if (m is not null) throw new InvalidOperationException(m);
                SendTest(PrinterEncoders.FeedOne(p), "Feed");
            }),
        };

        // An Id of 0 marks a new profile and picks the "Add printer" title. Require is passed in
        // as the validator.
        if (!FormWindow.Show(owner, profile.Id == 0 ? "Add printer" : "Printer settings", fields, Require, extra, 520))
            return false;

        // Gives the copy the original id before saving, so an edit targets the same record and a
        // new printer goes in with 0.
        p.Id = profile.Id;
        p.RememberOnRoll();
        AppServices.Db.SavePrinter(p);
        profile.Id = p.Id; // so the caller sees the new id after adding
        return true;
    }

    // Field helpers.
    internal static FieldDesc T(string key, string group, string label, Func<string?> get, Action<string> set,
        string? help = null, Func<IEnumerable<string>>? choices = null)
    {
        // Type is left unset here, unlike the other helpers. Set casts to string, so the form must
        // pass a string or null. Choices is a delegate, so the Windows printer list is built only
        // when it is called.
        return new FieldDesc
        {
            Key = key,
            Group = group,
            Label = label,
            Get = () => get(),
            Set = v => set((string)v),
            Help = help,
            Choices = choices,
        };
    }

    internal static FieldDesc N(string key, string group, string label, Func<double> get, Action<double> set,
        double step, double min, double max, string? help = null)
    {
        return new FieldDesc
        {
            Key = key,
            Group = group,
            Label = label,
            Type = typeof(double),
            Get = () => (object?)get(),
            Set = v => set(Convert.ToDouble(v)),
            Step = step,
            Min = min,
            Max = max,
            Help = help,
        };
    }

    /// <summary>
    /// The step is fixed at 1. Convert.ToInt32 rounds a fractional value to the nearest even
    /// integer, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    internal static FieldDesc N(string key, string group, string label, Func<int> get, Action<int> set, int min, int max, string? help = null)
    {
        return new FieldDesc
        {
            Key = key,
            Group = group,
            Label = label,
            Type = typeof(int),
            Get = () => (object?)get(),
            Set = v => set(Convert.ToInt32(v)),
            Step = 1,
            Min = min,
            Max = max,
            Help = help,
        };
    }

    /// <summary>
    /// The constraint limits T to enum types. Set unboxes the incoming object as T, so the form has
    /// to supply a value of that enum.
    /// </summary>
    internal static FieldDesc E<T>(string key, string group, string label, Func<T> get, Action<T> set, string? help = null)
        where T : struct, Enum
    {
        return new FieldDesc
        {
            Key = key,
            Group = group,
            Label = label,
            Type = typeof(T),
            Get = () => (object?)get(),
            Set = v => set((T)v),
            Help = help,
        };
    }
}
