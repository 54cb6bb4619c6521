/*
 * Shows a modal window that reads a courier-label PDF into memory, splits it into label regions,
 * renders each region as a 1-bit label image and prints the ticked ones. Work runs in a fixed
 * order: Open stores the bytes, Load asks PdfLabels for regions under the chosen crop mode and
 * builds one card per region, Rebuild renders every region for the current size, turn and
 * darkness, and UpdateButton recounts what would print. Changing the crop mode reloads the
 * regions, while changing the turn, size, darkness or printer only re-renders them. PrintAsync
 * sends the ticked images either as separate design jobs for file printers or as one raster job
 * for other printers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using SelnoVex.App.Printing;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Dialogs;

/// Opens a courier-label PDF, finds each label on it,
/// turns and fits it to the printer's roll, shows them and prints them.
public sealed class PdfLabelsWindow : Window
{
    /// <summary>
    /// Stays null until a PDF has been read, and Load and Rebuild do nothing while it is null.
    /// </summary>
    private byte[]? _pdf;
    private string _file = "";

    /// <summary>
    /// Holds one entry per region in the same order as the cards in _previews, and both are cleared
    /// together in Load.
    /// </summary>
    private readonly List<Item> _items = new();
    private readonly WrapPanel _previews = new();
    private readonly TextBlock _fileText;
    private readonly ComboBox _printer, _crop, _rotate, _size;
    private readonly Slider _dark;
    private readonly TextBox _copies;
    private readonly TextBlock _status;
    private readonly Button _print;
    private readonly TextBlock _empty;
    /// <summary>
    /// _loading stops Load from running again while it is still running; _busy keeps the print
    /// button disabled while a print is in progress.
    /// </summary>
    private bool _loading, _busy;

    private static Style St(string key) => (Style)Application.Current.FindResource(key);
    private static Brush Br(string key) => (Brush)Application.Current.FindResource(key);

    private PdfLabelsWindow(Window owner, string? file)
    {
        Owner = owner;
        Title = "Print courier labels from PDF";
        Style = St("AppWindow");
        Width = 1000; Height = 720;
        ShowInTaskbar = false;
        AllowDrop = true;
        WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        ScreenFit.Fit(this, 0.95);

        _fileText = new TextBlock { Style = St("Hint"), VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0), TextTrimming = TextTrimming.CharacterEllipsis };
        _printer = new ComboBox { MinWidth = 260 };
        _crop = new ComboBox { Width = 200 };
        _rotate = new ComboBox { Width = 150 };
        _size = new ComboBox { Width = 220 };
        // Darkness runs from 100 to 220 and snaps to steps of 10, so Rebuild always passes a whole
        // multiple of ten to MakeLabel.
        _dark = new Slider { Minimum = 100, Maximum = 220, Value = 160, Width = 160, TickFrequency = 10,
            IsSnapToTickEnabled = true };
        _copies = new TextBox { Text = "1", Width = 50 };
        _status = new TextBlock { Foreground = Br("Muted"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        _print = new Button { Style = St("Primary"), MinWidth = 150, Padding = new Thickness(14, 8, 14, 8) };
        _empty = new TextBlock
        {
            Text = "Open a PDF from your courier or marketplace (or drag it here). Each label is found, " +
                   "turned to fit your label roll and shown here before printing.",
            TextWrapping = TextWrapping.Wrap, Style = St("Hint"), FontSize = 14,
            Margin = new Thickness(20), MaxWidth = 520
        };

        var root = new DockPanel { Margin = new Thickness(18) };

        var top = new StackPanel();
        top.Children.Add(new TextBlock { Text = "Print courier labels from PDF", Style = St("H1") });
        var open = new Button { Content = "Open PDF…", Padding = new Thickness(12, 5, 12, 5) };
        open.Click += (_, _) => Browse();
        top.Children.Add(new DockPanel
        {
            Margin = new Thickness(0, 4, 0, 10),
            Children = { open, _fileText }
        });
        var bright = new StackPanel { Orientation = Orientation.Horizontal };
        bright.Children.Add(new TextBlock { Text = "Lighter ", Style = St("Hint"), VerticalAlignment = VerticalAlignment.Center });
        bright.Children.Add(_dark);
        bright.Children.Add(new TextBlock { Text = " Darker", Style = St("Hint"), VerticalAlignment = VerticalAlignment.Center });
        var opts = new WrapPanel();
        opts.Children.Add(Opt("Label printer", _printer));
        opts.Children.Add(Opt("Find the label", _crop));
        opts.Children.Add(Opt("Turn", _rotate));
        opts.Children.Add(Opt("Label size", _size));
        opts.Children.Add(Opt("Print", bright));
        opts.Children.Add(Opt("Copies of each", _copies));
        top.Children.Add(opts);
        DockPanel.SetDock(top, Dock.Top);
        root.Children.Add(top);

        var bottom = new DockPanel { Margin = new Thickness(0, 10, 0, 0) };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        var close = new Button { Content = "Close", IsCancel = true, MinWidth = 90, Margin = new Thickness(0, 0, 8, 0) };
        _print.Click += async (_, _) => await PrintAsync();
        buttons.Children.Add(close);
        buttons.Children.Add(_print);
        DockPanel.SetDock(buttons, Dock.Right);
        bottom.Children.Add(buttons);
        bottom.Children.Add(_status);
        DockPanel.SetDock(bottom, Dock.Bottom);
        root.Children.Add(bottom);

        // The hint and the previews share one grid cell, and Load collapses the hint whenever at
        // least one label is found.
        var stage = new Border { Background = Br("Stage"), CornerRadius = new CornerRadius(8), Padding = new Thickness(10), Child = new ScrollViewer {
            Content = new Grid { Children = { _empty, _previews } },
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto } };
        root.Children.Add(stage);

        Content = root;

        // What can be found on the PDF.
        foreach (var (t, m) in new[]
        {
            ("Automatic (the label on each page)", PdfCropMode.Auto),
            ("Whole page", PdfCropMode.WholePage),
            ("Top half of each page", PdfCropMode.TopHalf),
            ("Bottom half of each page", PdfCropMode.BottomHalf),
            ("Left half", PdfCropMode.LeftHalf),
            ("Right half", PdfCropMode.RightHalf),
            ("Four per page (2 × 2)", PdfCropMode.Quarters),
        })
            _crop.Items.Add(new ComboBoxItem { Content = t, Tag = m });
        // The first entry is selected before the SelectionChanged handlers are attached further
        // down, so this does not start a Load.
        _crop.SelectedIndex = 0;

        foreach (var (t, m) in new[]
        {
            ("Automatic", PdfRotate.Auto),
            ("Don't turn", PdfRotate.None),
            ("Quarter turn right", PdfRotate.Right90),
            ("Quarter turn left", PdfRotate.Left90),
            ("Upside down", PdfRotate.UpsideDown),
        })
            _rotate.Items.Add(new ComboBoxItem { Content = t, Tag = m });
        _rotate.SelectedIndex = 0;

        // Only printers that can actually print a label.
        var printers = AppServices.Db.ListPrinters().Where(p => p.Connection != PrinterConnection.WindowsDriver).ToList();
        _printer.ItemsSource = printers;
        // Prefers the printer saved under "pdf_printer" after the last successful print, then the
        // default printer, then the first one; the selection stays null when no printers are
        // listed.
        _printer.SelectedItem = printers.FirstOrDefault(p => p.Name == AppServices.Db.GetSetting("pdf_printer"))
                                   ?? printers.FirstOrDefault(p => p.IsDefault) ?? printers.FirstOrDefault();
        FillSizes();
        // A different printer can have a different loaded roll, so the size list is rebuilt before
        // the labels are rendered again.
        _printer.SelectionChanged += (_, _) => { FillSizes(); Rebuild(); };
        // Regions depend on the crop mode, so only this choice runs a full Load; the other choices
        // only re-render the regions already found.
        _crop.SelectionChanged += (_, _) => Load();
        foreach (var s in new[] { _rotate, _size })
            s.SelectionChanged += (_, _) => Rebuild();
        _dark.ValueChanged += (_, _) => Rebuild();
        // Copies only changes the count on the button; the images stay the same.
        _copies.TextChanged += (_, _) => UpdateButton();

        Drop += (_, e) =>
        {
            // Only the first dropped file is used, and only if its name ends in .pdf, in any
            // letter case.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] f && f.Length > 0 &&
                f[0].EndsWith(".pdf", System.StringComparison.OrdinalIgnoreCase))
                Open(f[0]);
        };
        Loaded += (_, _) =>
        {
            // The window still opens without printers so the PDF can be previewed, but
            // UpdateButton keeps printing disabled.
            if (printers.Count == 0)
                Status("No label printer is set up yet. Add one in Settings → Printers.", true);
            // With no file given, the file dialog opens at once; if it is cancelled, the hint
            // stays on screen.
            if (file != null)
                Open(file);
            else
                Browse();
        };
        UpdateButton();
    }

    public static void Show(Window owner, string? file = null)
    {
        new PdfLabelsWindow(owner, file).ShowDialog();
    }

    private PrinterProfile? Printer => _printer.SelectedItem as PrinterProfile;

    /// Which label sizes can be chosen: the roll in the machine first, then
    /// the sizes these label PDFs are almost always printed on.
    private void FillSizes()
    {
        // Keeps the earlier choice by matching its text. A roll entry whose text has changed will
        // not match, and the list then falls back to its first entry.
        var keep = _size.SelectedItem as SizeChoice;
        var sizes = new List<SizeChoice>();
        var roll = Printer?.CurrentRoll;
        if (roll != null)
            sizes.Add(new SizeChoice($"Loaded roll: {roll} ({roll.SizeText})", roll.WidthMm, roll.HeightMm, true));
        sizes.Add(new SizeChoice("4 × 6 in (102 × 152 mm)", 101.6, 152.4));
        sizes.Add(new SizeChoice("100 × 150 mm", 100, 150));
        sizes.Add(new SizeChoice("4 × 4 in (102 × 102 mm)", 101.6, 101.6));
        sizes.Add(new SizeChoice("100 × 100 mm", 100, 100));
        sizes.Add(new SizeChoice("4 × 3 in (102 × 76 mm)", 101.6, 76.2));
        _size.ItemsSource = sizes;
        _size.SelectedItem = sizes.FirstOrDefault(s => keep != null && s.Text == keep.Text) ?? sizes[0];
    }

    private LabelStock Stock
    {
        get
        {
            // With nothing selected, 4 × 6 in is used. The gap comes from the loaded roll, or is 3
            // mm when there is none.
            var s = _size.SelectedItem as SizeChoice ?? new SizeChoice("", 101.6, 152.4);
            return new LabelStock { WidthMm = s.W, HeightMm = s.H, GapMm = Printer?.CurrentRoll?.GapMm ?? 3, Columns = 1, CornerRadiusMm = 0 };
        }
    }
    /// <summary>
    /// A missing printer makes the comparison false, so both a missing printer and a DPI of zero or
    /// less give 203.
    /// </summary>
    private int Dpi => Printer?.Dpi > 0 ? Printer.Dpi : 203;

    private void Browse()
    {
        var dlg = new OpenFileDialog { Filter = "PDF files (*.pdf)|*.pdf", Title = "Open courier labels (PDF)" };
        if (dlg.ShowDialog(this) == true) Open(dlg.FileName);
    }

    private void Open(string file)
    {
        try
        {
            // Reads the whole file before changing any state, so a file that cannot be read leaves
            // the PDF that was shown before.
            _pdf = File.ReadAllBytes(file);
            _file = file;
            _fileText.Text = Path.GetFileName(file);
            _items.Clear();
            _previews.Children.Clear();
            _empty.Visibility = Visibility.Visible;
            UpdateButton();
            Load();
        }
        catch (System.Exception ex)
        {
            Status("That PDF cannot be opened: " + ex.Message, true);
        }
    }

    /// Find the labels on the PDF and show them.
    private void Load()
    {
        if (_pdf == null || _loading) return;
        _loading = true;
        try
        {
            Cursor = Cursors.Wait;
            var crop = (PdfCropMode)((ComboBoxItem)_crop.SelectedItem).Tag;
            // Regions are found before the old items are cleared, so if this throws, the earlier
            // previews stay on screen.
            var found = PdfLabels.FindLabels(_pdf, crop);
            _items.Clear();
            _previews.Children.Clear();
            foreach (var region in found)
            {
                var pic = new Image { Stretch = Stretch.Uniform, Height = 260, Margin = new Thickness(0, 4, 0, 0) };
                RenderOptions.SetBitmapScalingMode(pic, BitmapScalingMode.HighQuality);
                // Region pages count from zero, so the first page is shown as "Page 1".
                var chk = new CheckBox { Content = $"Page {region.Page + 1}", IsChecked = true };
                // Ticking or unticking a card changes the count on the button.
                chk.Checked += (_, _) => UpdateButton();
                chk.Unchecked += (_, _) => UpdateButton();
                _items.Add(new Item { Region = region, Include = chk, Picture = pic });

                var card = new Border
                {
                    Background = Brushes.White,
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8),
                    Margin = new Thickness(0, 0, 10, 10),
                    BorderBrush = Br("Line"),
                    BorderThickness = new Thickness(1),
                    Child = new StackPanel { Children = { chk, pic } }
                };
                _previews.Children.Add(card);
            }
            _empty.Visibility = _items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            if (_items.Count == 0)
                Status("No labels were found in this PDF. Try \"Whole page\".", true);
            // Renders the images for the new regions; the cards show no picture until this runs.
            Rebuild();
        }
        catch (System.Exception ex)
        {
            Status("That PDF cannot be read: " + ex.Message, true);
        }
        finally
        {
            _loading = false;
            Cursor = null;
        }
    }

    /// Turn, fit and threshold every label again (after the roll or the
    /// alignment changes).
    private void Rebuild()
    {
        // With nothing to render, only the button is refreshed, and it is disabled because no item
        // has an image.
        if (_pdf == null || _items.Count == 0) { UpdateButton(); return; }
        try
        {
            Cursor = Cursors.Wait;
            var rotate = (PdfRotate)((ComboBoxItem)_rotate.SelectedItem).Tag;
            var stock = Stock;
            foreach (var item in _items)
            {
                item.Bitmap = null;
                item.Picture.Source = null;
            }
            foreach (var item in _items)
            {
                // The image stored on the item is used both for the preview and for printing. A
                // label that throws here stops the loop, and every label after it is left without
                // an image.
                item.Bitmap = PdfLabels.MakeLabel(_pdf, item.Region, stock, Dpi, rotate, (int)_dark.Value, 1.5);
                item.Picture.Source = Rasterizer.ToBitmapSource(item.Bitmap);
            }
            // For example, three regions on a 4 × 6 in label at 203 dpi give "3 labels found in
            // file.pdf · 101.6 × 152.4 mm at 203 dpi."
            Status($"{_items.Count} label{(_items.Count == 1 ? "" : "s")} found in {Path.GetFileName(_file)} · " +
                   $"{stock.WidthMm:0.#} × {stock.HeightMm:0.#} mm at {Dpi} dpi. Untick any you don't want.");
        }
        catch (System.Exception ex)
        {
            Status(ex.Message, true);
        }
        finally
        {
            Cursor = null;
            UpdateButton();
        }
    }

    /// <summary>
    /// Text that is not a number gives 1, and numbers are clamped to 1–99: "0" gives 1 and "150"
    /// gives 99.
    /// </summary>
    private int Copies => int.TryParse(_copies.Text, out var n) ? System.Math.Clamp(n, 1, 99) : 1;

    private void UpdateButton()
    {
        // Counts only ticked items that have an image. For example, three ticked labels with 2
        // copies show "Print 6 labels".
        var n = _items.Count(i => i.Include.IsChecked == true && i.Bitmap != null) * Copies;
        _print.Content = n == 0 ? "Print" : $"Print {n} label{(n == 1 ? "" : "s")}";
        _print.IsEnabled = n > 0 && Printer != null && !_busy;
    }

    private void Status(string text, bool error = false)
    {
        _status.Text = text;
        _status.Foreground = Br(error ? "Danger" : "Muted");
    }

    private async System.Threading.Tasks.Task PrintAsync()
    {
        var p = Printer;
        // Takes the ticked items before any await, so ticking a box during printing does not
        // change the job.
        var chosen = _items.Where(i => i.Include.IsChecked == true && i.Bitmap != null).ToList();
        if (p == null || chosen.Count == 0) return;
        if (!AppServices.License.CanPrint)
        {
            Status(AppServices.License.Message, true);
            return;
        }
        var stock = Stock;
        // Asks the user to confirm the roll against the chosen size; if they decline, nothing is
        // sent and the print button is never disabled.
        if (!PrinterStatusService.ConfirmRoll(this, p, stock)) return;

        // Disables the button before the first await so that a second click cannot start another
        // print.
        _busy = true;
        UpdateButton();
        try
        {
            // Progress messages are shown in the status line. If the printer is not ready, the
            // status is cleared and the finally block enables the button again.
            if (!await PrinterStatusService.EnsureReadyAsync(this, p, m => Status(m)))
            {
                Status("");
                return;
            }
            int copies = Copies;
            int done = 0;
            var name = "Courier labels — " + Path.GetFileNameWithoutExtension(_file);
            // File printers get one ordinary print job per label, each printing the number of
            // copies.
            if (p.Connection == PrinterConnection.File)
            {
                foreach (var i in chosen)
                {
                    await PrintService.PrintAsync(new PrintJob
                    {
                        Design = DesignFor(i.Bitmap!, stock, Dpi, name),
                        Quantities = new List<int> { copies }
                    }, p, new List<string>(), new System.Progress<string>(m => Status(m)));
                    done += copies;
                }
            }
            else
            {
                Status("Sending to " + p.Name + "…");
                // Raster printers: one job carrying every label found.
                var pages = chosen.Select(i => new LabelPage(i.Bitmap!, copies)).ToList();
                var data = PrinterEncoders.BuildJob(p, p.StockFor(stock), pages);
                await PrinterTransport.SendAsync(p, data, "SelnoVex Designer Pro - " + name);
                // For example, three labels with 2 copies each give 6.
                done = chosen.Count * copies;
                // Adds each label to the print history without sending it to the printer again.
                foreach (var i in chosen)
                    PrintService.Record(new PrintJob { Design = DesignFor(i.Bitmap!, stock, Dpi, name), Quantities = new List<int> { copies } }, p.Name);
            }

            // The printer is saved only after a successful send, so the next time the window opens
            // it selects this printer.
            AppServices.Db.SetSetting("pdf_printer", p.Name);
            MainWindow.Toast($"Sent {done} courier label{(done == 1 ? "" : "s")} to {p.Name}");
            Status($"Sent {done} label{(done == 1 ? "" : "s")} to {p.Name}.");
        }
        catch (System.Exception ex)
        {
            Status("Could not print: " + ex.Message, true);
        }
        finally
        {
            _busy = false;
            UpdateButton();
        }
    }

    /// Wrap one label's 1-bit image as a document with a single full-size picture,
    /// so it prints through the ordinary label path.
    private static LabelDocument DesignFor(MonoBitmap bmp, LabelStock stock, int dpi, string name)
    {
        // The 1-bit image is encoded as PNG and stored as base64 inside the image element.
        var src = Rasterizer.ToBitmapSource(bmp);
        var enc = new PngBitmapEncoder();
        enc.Frames.Add(BitmapFrame.Create(src));
        using var ms = new MemoryStream();
        enc.Save(ms);
        var doc = new LabelDocument { Name = name, Category = "Courier labels", Stock = stock, Dpi = dpi };
        // The picture fills the whole label from the top-left corner, and KeepAspect is false, so
        // it is stretched to exactly the stock size. The image is already 1-bit, so the threshold
        // of 128 keeps black and white as they are.
        doc.Elements.Add(new ImageElement
        {
            Name = "Courier label",
            X = 0, Y = 0,
            W = stock.WidthMm, H = stock.HeightMm,
            ImageBase64 = System.Convert.ToBase64String(ms.ToArray()),
            Mode = ImageMode.Threshold, Threshold = 128, KeepAspect = false
        });
        return doc;
    }

    /// <summary>
    /// Pairs a region found by Load with its checkbox and preview. Bitmap is null until Rebuild
    /// renders the region, and it is replaced on every Rebuild.
    /// </summary>
    private sealed class Item
    {
        public required PdfLabelRegion Region { get; init; }
        public MonoBitmap? Bitmap { get; set; }
        public required CheckBox Include { get; init; }
        public required Image Picture { get; init; }
    }

    /// <summary>
    /// The combo box shows ToString, which is the choice's text.
    /// </summary>
    private sealed record SizeChoice(string Text, double W, double H, bool FromRoll = false)
    {
        public override string ToString() => Text;
    }

    /// <summary>
    /// Puts a small caption above a control, for the row of options.
    /// </summary>
    private static StackPanel Opt(string label, FrameworkElement c)
    {
        var p = new StackPanel { Margin = new Thickness(0, 0, 16, 8) };
        p.Children.Add(new TextBlock { Text = label, Style = St("Hint"), Margin = new Thickness(0, 0, 0, 2) });
        p.Children.Add(c);
        return p;
    }
}
