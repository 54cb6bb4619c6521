// The rules, branches and error paths the jobs rest on.
using System.IO.Compression;
using System.Text;
using SelnoVex.Core.Barcodes;
using SelnoVex.Core.Data;
using SelnoVex.Core.Licensing;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;
using SelnoVex.Core.Weighing;

namespace SelnoVex.Tests;

/// <summary>
/// Feeds bytes through the parsers ScaleParsers.Create picks for each protocol and checks the
/// readings that come out.
/// </summary>
public class ScaleProtocolTests
{
    /// <summary>
    /// Each call builds a new parser, so no half line is left over from another feed. Latin1 maps
    /// each char to one byte.
    /// </summary>
    private static List<ScaleReading> Feed(ScaleSettings s, string text) =>
        ScaleParsers.Create(s).Feed(Encoding.Latin1.GetBytes(text)).ToList();

    [Fact]
    public void Continuous_text_reads_stable_moving_units_and_overload()
    {
        var s = new ScaleSettings { Protocol = ScaleProtocol.ContinuousText };
        // In "+  1.250kg" the spaces are removed, so 1.250 kg becomes 1250 g. Each CR ends a line,
        // and the LF after it ends an empty line that is dropped, which gives four readings.
        var r = Feed(s, "ST,GS,+  1.250kg\r\nUS,GS,+  0.980kg\r\nST,GS,  500 g\r\nOL,GS,------\r\n");
        Assert.Equal(4, r.Count);
        Assert.True(r[0].Stable); Assert.Equal(1250m, r[0].NetG);
        // "US,GS" holds no "ST", so the ContinuousText parser reports this reading as moving.
        Assert.False(r[1].Stable);
        Assert.Equal(500m, r[2].NetG);
        // "------" holds no digits, so the pattern fails; the line holds "OL", so the reading is
        // overload only.
        Assert.True(r[3].Overload); Assert.False(r[3].Valid);
    }

    [Fact]
    public void A_frame_split_over_two_reads_gives_one_reading()
    {
        var p = ScaleParsers.Create(new ScaleSettings { Protocol = ScaleProtocol.ContinuousText });
        // The half line stays in the parser's buffer, which is why the same parser instance must
        // take both feeds.
        Assert.Empty(p.Feed("ST,GS,+  0.4"u8));
        // Joined, the line reads "ST,GS,+  0.412kg", which gives 412 g.
        Assert.Equal(412m, Assert.Single(p.Feed("12kg\r\n"u8)).NetG);
    }

    [Fact]
    public void Ecr_request_answers_and_motion_flag()
    {
        var s = new ScaleSettings { Protocol = ScaleProtocol.EcrWeightRequest };
        var p = ScaleParsers.Create(s);
        Assert.Equal("W\r"u8.ToArray(), p.Request);
        // Strings are split after "\x02" because a C# \x escape takes up to four hex digits, and
        // "\x020" would become a different character. STX is a control byte below 0x20 and is
        // dropped. The second line holds the motion text "?".
        var r = Feed(s, "\x02" + "0.750kg\r\x02" + "?0.700kg\r");
        Assert.True(r[0].Stable);
        Assert.False(r[1].Stable);
    }

    [Fact]
    public void Custom_protocol_uses_its_pattern_unescaped_commands_and_implied_decimals()
    {
        // @"R\r" holds a real backslash that Regex.Unescape turns into CR. An empty zero command
        // gives null.
        var s = new ScaleSettings
        {
            Protocol = ScaleProtocol.Custom, CustomRequest = @"R\r", CustomZeroCommand = "", Decimals = 3,
            CustomPattern = @"N(?<w>\d+)", CustomStableText = "S",
        };
        var p = ScaleParsers.Create(s);
        Assert.Equal("R\r"u8.ToArray(), p.Request);
        Assert.Null(p.ZeroCommand);
        var r = Feed(s, "S N01250\r");
        // The pattern has no unit group and "01250" has no point, so the number counts in steps of
        // 10^-3 kg: 1250 × 1000 / 10^3 gives 1250 g.
        Assert.Equal(1250m, r[0].NetG);
        // The stable text "S" appears in the line.
        Assert.True(r[0].Stable);
    }

    [Fact]
    public void Seven_bit_masking_clears_the_parity_bit()
    {
        var s = new ScaleSettings { Protocol = ScaleProtocol.ContinuousText, Mask7Bit = true };
        // Every byte gets bit 7 set. Without the mask, CR would arrive as 0x8D and would never end
        // the line.
        var bytes = Encoding.ASCII.GetBytes("ST,GS,1.000kg\r").Select(b => (byte)(b | 0x80)).ToArray();
        Assert.Equal(1000m, Assert.Single(ScaleParsers.Create(s).Feed(bytes)).NetG);
    }

    [Fact]
    public void Dialog06_reads_weight_and_prices_and_the_price_acknowledgement()
    {
        var s = ScaleSettings.Preset(ScaleBrand.Dibal);
        // The cast holds only if the Dibal preset selects Dialog 06.
        var p = (Dialog06Parser)ScaleParsers.Create(s);
        Assert.Equal(new byte[] { 4, 5 }, p.Request);
        // Split on ESC, the record gives "02", then status "0", weight "00412", unit price
        // "002800" and total "001154".
        var r = Assert.Single(p.Feed(Encoding.ASCII.GetBytes("\x02" + "02\x1b" + "0\x1b" + "00412\x1b" + "002800\x1b" + "001154\x03")));
        // 412 g from "00412" means the preset's Decimals is 3, since 412 × 1000 / 10^3 = 412.
        Assert.Equal(412m, r.NetG);
        // 2800 pence is £28.00, and 1154 pence is £11.54.
        Assert.Equal(28.00m, r.ScaleUnitPrice);
        Assert.Equal(11.54m, r.ScaleTotalPrice);
        Assert.True(r.Stable);
        // Each Feed clears LastAck first, so the answer must arrive in the same feed that is
        // checked.
        p.Feed(new byte[] { 0x15 });
        Assert.False(p.LastAck);
        p.Feed(new byte[] { 0x06 });
        Assert.True(p.LastAck);
        // £28 × 100 = 2800 pence, padded to the six digits "002800".
        Assert.Equal("\x04\x02" + "01\x1b" + "002800\x1b\x03", Encoding.ASCII.GetString(Dialog06Parser.UnitPriceRecord(28m)));
    }

    [Fact]
    public void Vendor_dll_results_decode_to_stable_moving_overload_or_no_reading()
    {
        // Each buffer is padded with zeros to 32 bytes; Decode cuts the text at the first NUL.
        byte[] Buf(string s) { var b = new byte[32]; Encoding.ASCII.GetBytes(s).CopyTo(b, 0); return b; }
        Assert.True(LongflyDllReading.Decode(0xF0, Buf("1.234")).Stable);
        Assert.Equal(1234m, LongflyDllReading.Decode(0xF0, Buf("1.234")).NetG);
        Assert.False(LongflyDllReading.Decode(-1, Buf("1.200")).Stable);
        // Code -2 is checked before the text, so an empty buffer still reports an overload.
        Assert.True(LongflyDllReading.Decode(-2, Buf("")).Overload);
        // 0x10 is neither 0xF0 nor -1, so the reading carries a message instead of a weight.
        Assert.NotNull(LongflyDllReading.Decode(0x10, Buf("")).Message);
    }

    [Fact]
    public void Raw_bytes_show_control_characters_by_name()
    {
        // Bytes below 0x20 show by name, and 0xF0, at or above 0x7F, shows as hex.
        Assert.Equal("<STX>1.0kg<CR><LF><F0>", EscapeText.Show(new byte[] { 2, (byte)'1', (byte)'.', (byte)'0', (byte)'k', (byte)'g', 13, 10, 0xF0 }));
    }
}

public class PrinterTests
{
    private static string Ascii(byte[] b) => Encoding.ASCII.GetString(b);
    /// <summary>
    /// One 50 × 30 mm stock with a 3 mm gap serves most printer tests.
    /// </summary>
    private static readonly LabelStock Stock = new() { WidthMm = 50, HeightMm = 30, GapMm = 3 };

    [Fact]
    public void Tspl_job_sets_up_the_media_and_sends_a_clear_bit_as_black()
    {
        var p = new PrinterProfile { Language = PrinterLanguage.TSPL, Darkness = 12, SpeedIps = 3, Media = MediaSensing.BlackMark };
        // A 16-pixel row packs into two bytes; only pixel (0,0) is set.
        var bmp = new MonoBitmap(16, 2); bmp[0, 0] = true;
        var job = PrinterEncoders.BuildJob(p, Stock, [new LabelPage(bmp, 2)]);
        var text = Ascii(job);
        Assert.Contains("SIZE 50 mm,30 mm", text);
        Assert.Contains("BLINE 3 mm,0 mm", text);
        Assert.Contains("DIRECTION 0\r\nSPEED 3\r\nDENSITY 12", text);
        Assert.Contains("PRINT 1,2", text);
        // The offset points just past the BITMAP header, at the first byte of picture data.
        int at = text.IndexOf("BITMAP 0,0,2,2,0,") + "BITMAP 0,0,2,2,0,".Length;
        // With only the top bit of the first byte cleared, the set pixel is sent as a clear bit
        // and the rest as set bits.
        Assert.Equal(0x7F, job[at]);                 // pixel 0 black: bit clear
        p.InvertBitmap = true;
        job = PrinterEncoders.BuildJob(p, Stock, [new LabelPage(bmp, 1)]);
        // InvertBitmap flips that byte from 0x7F to 0x80.
        Assert.Equal(0x80, job[Ascii(job).IndexOf("BITMAP 0,0,2,2,0,") + "BITMAP 0,0,2,2,0,".Length]);
    }

    [Fact]
    public void Label_media_overrides_the_printer_and_continuous_cpcl_does_not_feed_to_a_gap()
    {
        var p = new PrinterProfile { Language = PrinterLanguage.CPCL, Media = MediaSensing.Gap };
        // The label's continuous media wins over the printer's gap setting.
        var stock = p.StockFor(new LabelStock { Media = MediaSensing.Continuous });
        var text = Ascii(PrinterEncoders.BuildJob(p, stock, [new LabelPage(new MonoBitmap(8, 1), 1)]));
        Assert.DoesNotContain("FORM", text);
        Assert.Contains("EG 1 1 0 0 00", text);
        // A stock with no media of its own takes the printer's Gap.
        Assert.Equal(MediaSensing.Gap, p.StockFor(new LabelStock()).Media);
    }

    [Fact]
    public void Zpl_upside_down_and_offsets_move_the_picture()
    {
        var p = new PrinterProfile { Language = PrinterLanguage.ZPL, Dpi = 203, OffsetXmm = 1 };   // 1 mm = 8 dots
        var bmp = new MonoBitmap(16, 1); bmp[0, 0] = true;
        // An 8-dot shift moves the set pixel from the first byte into the top bit of the second,
        // which gives "0080".
        Assert.Contains(",2,0080^FS", Ascii(PrinterEncoders.BuildJob(p, Stock, [new LabelPage(bmp, 1)])));
        p.OffsetXmm = 0; p.Rotate180 = true;
        // Turned half round, pixel 0 of 16 becomes pixel 15, the lowest bit of the last byte,
        // which gives "0001".
        Assert.Contains(",2,0001^FS", Ascii(PrinterEncoders.BuildJob(p, Stock, [new LabelPage(bmp, 1)])));
    }

    [Fact]
    public void Calibrate_and_feed_speak_each_language()
    {
        var tspl = new PrinterProfile { Language = PrinterLanguage.TSPL };
        Assert.EndsWith("GAPDETECT\r\n", Ascii(PrinterEncoders.Calibrate(tspl, Stock)));
        Assert.EndsWith("BLINEDETECT\r\n", Ascii(PrinterEncoders.Calibrate(tspl, new LabelStock { Media = MediaSensing.BlackMark })));
        Assert.Contains("~JC", Ascii(PrinterEncoders.Calibrate(new PrinterProfile { Language = PrinterLanguage.ZPL }, Stock)));
        Assert.Equal("FORMFEED\r\n", Ascii(PrinterEncoders.FeedOne(tspl)));
        Assert.StartsWith("SIZE", Ascii(PrinterEncoders.TestLabel(tspl, Stock)));
    }

    [Fact]
    public void Printer_status_answers_decide_whether_printing_may_go_ahead()
    {
        var ok = PrinterStatusQuery.ParseTspl(0x00);
        Assert.Equal(PrinterState.Ready, ok.State);
        Assert.True(ok.CanPrint);
        var bad = PrinterStatusQuery.ParseTspl(0x05);
        Assert.Equal(PrinterState.OutOfPaper, bad.State);
        Assert.False(bad.CanPrint);
        Assert.Contains("close the lid", bad.Message);
        // An empty answer leaves the state unknown but does not block printing.
        var silent = PrinterStatusQuery.ParseZpl("");
        Assert.Equal(PrinterState.Unknown, silent.State);
        Assert.True(silent.CanPrint);
        Assert.Equal(PrinterState.Paused, PrinterStatusQuery.ParseZpl("\x02" + "030,0,1,0\x03\x02" + "000,0,0,0,0\x03").State);
    }

    [Fact]
    public async Task A_refused_connection_reports_the_printer_offline()
    {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        // The port is freed straight away, so the status query meets a refused connection.
        l.Start(); int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port; l.Stop();
        var st = await PrinterStatusQuery.QueryNetworkAsync("127.0.0.1", port, PrinterLanguage.ZPL);
        Assert.Equal(PrinterState.Offline, st.State);
        Assert.False(st.CanPrint);
    }

    [Fact]
    public void Loading_a_roll_tunes_the_printer_and_tuning_is_kept_on_the_roll()
    {
        var p = new PrinterProfile { Darkness = 8 };
        var roll = new RollPreset { Name = "Deli", Darkness = 14, Media = MediaSensing.BlackMark, OffsetYmm = 1.5 };
        p.Rolls = [roll];
        // Loading the roll copies its darkness and media onto the printer.
        p.LoadRoll(roll);
        Assert.Same(roll, p.CurrentRoll);
        Assert.Equal(14, p.Darkness);
        Assert.Equal(MediaSensing.BlackMark, p.Media);
        p.Darkness = 10;
        // RememberOnRoll writes the printer's current darkness back onto the loaded roll.
        p.RememberOnRoll();
        Assert.Equal(10, roll.Darkness);
        Assert.Contains("turned round", roll.Mismatch(new LabelStock { WidthMm = 30, HeightMm = 50 }, "P"));
    }

    [Fact]
    public void Png_of_a_mono_bitmap_has_its_size_and_pixels()
    {
        var b = new MonoBitmap(10, 3); b[1, 0] = true;
        var png = Png.FromMono(b);
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png[..4]);
        // After the 8-byte signature, the length, "IHDR", the width ending at byte 19 and the
        // height ending at byte 23 are big-endian, so these are their low bytes.
        Assert.Equal(10, png[19]); Assert.Equal(3, png[23]);
        int idat = Encoding.ASCII.GetString(png).IndexOf("IDAT");
        // The IDAT chunk's length is the big-endian word just before its type.
        int len = (png[idat - 4] << 24) | (png[idat - 3] << 16) | (png[idat - 2] << 8) | png[idat - 1];
        using var z = new ZLibStream(new MemoryStream(png, idat + 4, len), CompressionMode.Decompress);
        var raw = new MemoryStream(); z.CopyTo(raw);
        // Ten one-bit pixels take two bytes. 0xBF is 1011 1111, so pixel 1 is the only 0, that is,
        // the only black pixel.
        Assert.Equal(new byte[] { 0, 0xBF, 0xFF }, raw.ToArray()[..3]);   // filter 0, pixel 1 dark
    }

    [Fact]
    public void Pdf_crop_modes_cut_each_page()
    {
        var pdf = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "label.pdf"));
        Assert.Equal(4, PdfLabels.FindLabels(pdf, PdfCropMode.Quarters).Count);
        var top = Assert.Single(PdfLabels.FindLabels(pdf, PdfCropMode.TopHalf));
        // The top half of an A4 page's 842 pt height is 421 pt.
        Assert.Equal(421, top.H, 0);
        var whole = PdfLabels.MakeLabel(pdf, PdfLabels.FindLabels(pdf, PdfCropMode.WholePage)[0],
            new LabelStock { WidthMm = 150, HeightMm = 100 }, 203, PdfRotate.Auto, 160, 0);
        Assert.Equal(PrinterEncoders.MmToDots(150, 203), whole.Width);   // a portrait page on a landscape label is turned
        Assert.True(whole.CountBlack() > 0);
    }
}

public class CounterTests
{
    [Fact]
    public void Numbers_repeat_step_count_down_and_start_again_after_the_limit()
    {
        var c = new CounterSettings { Initial = 1, Step = 2, Repeat = 2, Limit = 5 };
        // Each number is printed twice and goes up by 2; after 5 it starts again at the Initial
        // value.
        Assert.Equal(new long[] { 1, 1, 3, 3, 5, 5, 1, 1 }, Enumerable.Range(0, 8).Select(i => c.ValueAt(1, i)));
        var down = new CounterSettings { Initial = 10, Direction = CounterDirection.Decremental, Limit = 8 };
        // From 9 the count goes down to the limit 8 and then wraps to 10, which implies a step of
        // one.
        Assert.Equal(new long[] { 9, 8, 10 }, Enumerable.Range(0, 3).Select(i => down.ValueAt(9, i)));
    }

    [Fact]
    public void The_next_run_starts_on_a_fresh_number_and_previews_group_repeats()
    {
        var c = new CounterSettings { Repeat = 3 };
        // Four labels from 1 with three repeats use 1, 1, 1, 2; the next run starts on 3, not on
        // the unfinished 2.
        Assert.Equal(3, c.NextAfter(1, 4));
        // The preview groups the labels as three of 0007 and one of 0008.
        Assert.Equal(new[] { ("0007", 3), ("0008", 1) }, c.PreviewGroups(7, 4, "0000"));
        Assert.Contains("each number on 3 labels", c.Describe(7));
    }
}

public class RecordTests
{
    [Fact]
    public void Product_fields_go_to_columns_or_extra_and_print_ticks_are_not_stored()
    {
        var p = new Product();
        p.SetField("price", "2.50");
        // A null value for an extra field is read back as an empty string.
        p.SetField("Shelf Life", null);
        p.Selected = true;
        Assert.Equal("2.50", p.Price);
        Assert.Equal("", p.ToRow()["Shelf Life"]);
        // The print tick must not appear in the serialised product.
        Assert.DoesNotContain("Selected", System.Text.Json.JsonSerializer.Serialize(p));
    }

    [Fact]
    public void A_wrong_check_digit_is_refused()
    {
        // For 501234567890, the weights 1 and 3 give a sum of 90, so the check digit is 0 and a
        // final 1 is refused.
        Assert.False(BarcodeService.Check(Symbology.EAN13, "5012345678901", null).ok);
        Assert.True(BarcodeService.Check(Symbology.EAN13, "5012345678900", null).ok);
    }

    [Fact]
    public void A_started_trial_without_registration_stays_unregistered()
    {
        // A started trial with a key that does not check out leaves the machine unregistered and
        // unable to print.
        var lic = LicenseService.Evaluate(null, "not-a-key", "M", DateTime.Now.AddDays(-1), DateTime.Now);
        Assert.Equal(LicenseState.Unregistered, lic.State);
        Assert.False(lic.CanPrint);
    }
}
