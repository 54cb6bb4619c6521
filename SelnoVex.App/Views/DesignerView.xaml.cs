/*
 * Code-behind for the label designer screen, which links the drawing canvas, the element and
 * label-setup property panels, the layers list, the sample-data box and the toolbar to one open
 * LabelDocument. Most edits change the document in place, then redraw the canvas, refresh the
 * panels and call Commit, which hands a snapshot to the UndoManager under a key. Undo and redo
 * hand back a different document object, so ApplyUndoState repoints every holder of `_doc`. Saving
 * compares the document's JSON with the last saved JSON to decide whether it is dirty. The
 * `_syncing` and `_unitSync` flags stop programmatic control updates from firing their own change
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelnoVex.App.Designer;
using SelnoVex.App.Dialogs;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Barcodes;
using SelnoVex.Core.Data;
using SelnoVex.Core.Fields;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;
using SelnoVex.Core.Templates;
using SelnoVex.App.Printing;
using SelnoVex.Core.Weighing;
using WinToolBar = System.Windows.Controls.ToolBar;

namespace SelnoVex.App.Views;

public partial class DesignerView
{
    /// <summary>
    /// Holds each copied element as its own JSON string, so later edits to the originals do not
    /// change what gets pasted. The field is static, so every designer view in the process shares
    /// one clipboard.
    /// </summary>
    private static List<string> _clipboard = new();

    /// <summary>
    /// Keeps document snapshots for undo and redo. Load resets it, Commit adds to it, and its
    /// Changed event keeps the Undo and Redo buttons enabled or disabled to match.
    /// </summary>
    private readonly UndoManager _undo = new();
    private LabelDocument _doc = null!;
    private long? _templateId;
    /// <summary>
    /// JSON of the document as last saved or loaded clean. Null means the document has never been
    /// saved, and IsDirty then reports true for any loaded document.
    /// </summary>
    private string? _savedJson;
    /// <summary>
    /// Parsed rows of the sample-data CSV. `_rowIndex` picks the row shown in the preview and is
    /// clamped whenever the rows are reloaded.
    /// </summary>
    private List<Dictionary<string, string>> _rows = new();
    private int _rowIndex;
    /// <summary>
    /// Set while code writes to DataBox or to the layers list selection, so their change handlers
    /// return early instead of committing or reselecting.
    /// </summary>
    private bool _syncing;
    /// <summary>
    /// Set while code changes the unit combo box, so UnitBox_Changed does not save the units again
    /// and start another full refresh.
    /// </summary>
    private bool _unitSync;
    /// <summary>
    /// True until the scroller first reports a usable width. Load skips ZoomFit while it is set,
    /// because the scroller has no size before then.
    /// </summary>
    private bool _firstLayout = true;
    /// <summary>
    /// While true, every scroller resize refits the label. Any manual zoom from buttons or the
    /// canvas wheel clears it, and ZoomFit sets it again.
    /// </summary>
    private bool _autoFit = true;
    /// <summary>
    /// Panel visibility chosen with the toggle buttons. Null lets the window width decide in
    /// ApplyResponsiveLayout, and a value overrides the width rule.
    /// </summary>
    private bool? _userLeft;
    private bool? _userRight;
    private bool _compactLeft;
    /// <summary>
    /// Panel widths the user last dragged to, already clamped by Splitter_DragCompleted.
    /// ApplyResponsiveLayout applies them on each layout pass.
    /// </summary>
    private double _leftWidth = 200;
    private double _rightWidth = 310;

    /// <summary>Raised when the title of the open label changes.</summary>
    public event EventHandler? TitleChanged;

    /// <summary>
    /// Adds a bullet after the name while there are unsaved changes, and shows "Untitled" when no
    /// document is loaded.
    /// </summary>
    public string DocumentTitle =>
        (_doc?.Name ?? "Untitled") + (IsDirty ? " •" : "");

    /// <summary>
    /// Serialises the whole document on every read and compares the result with `_savedJson`. Any
    /// change to the JSON counts as dirty, even one that is later undone by hand.
    /// </summary>
    public bool IsDirty => _doc is not null && _doc.ToJson() != _savedJson;

    public DesignerView()
    {
        InitializeComponent();
        // The flag stops UnitBox_Changed from storing the units again while the combo box only
        // shows the current setting.
        _unitSync = true;
        UnitBox.SelectedIndex = (int)Units.Current;
        _unitSync = false;
        // Fills the preset combo in the same order as the Presets array. SizePreset_Changed relies
        // on this, because it uses SelectedIndex as an index into that array.
        foreach (var p in Presets) SizePresets.Items.Add(p.Name);

        Canvas.SelectionChanged += (_, _) => OnSelectionChanged();
        Canvas.LiveEdit += (_, _) => { Props.RefreshValues(); UpdateStatus(); };
        Canvas.Edited += key => Commit(key);
        // When a text edit is asked for, a hidden properties panel is forced open through
        // `_userRight` and the Properties tab is selected. The focus call is queued on the
        // dispatcher, so it runs after this handler returns and the panel has been shown.
        Canvas.EditTextRequested += _ =>
        {
            if (RightPanel.Visibility != Visibility.Visible)
            { _userRight = true; ApplyResponsiveLayout(); }
            RightTabs.SelectedIndex = 0;
            Dispatcher.BeginInvoke(new Func<bool>(() => Props.FocusField("Text")));
        };
        // Each wheel step zooms by 15 percent in or out around the current zoom and turns off
        // automatic fitting. For example, zoom 10 becomes 11.5 when zooming in.
        Canvas.ZoomRequested += d => { _autoFit = false; SetZoom(Canvas.Zoom * (d > 0 ? 1.15 : 1 / 1.15)); };
        Canvas.ContextRequested += _ => ShowCanvasMenu();
        Canvas.RotateRequested += ccw => RotateSel(ccw);
        Props.RotateRequested += ccw => RotateSel(ccw);
        // Runs after the element property panel changes a value. The commit key joins the selected
        // element ids with the property key, so repeated edits of one property on the same
        // selection produce the same key.
        Props.Changed += key =>
        {
            if (key.EndsWith("Symbology", StringComparison.Ordinal)) Props.RefreshValues();
            Canvas.InvalidateVisual();
            RefreshLayers();
            Commit("prop:" + string.Join(",", Canvas.Selected) + key);
            UpdateStatus();
        };
        // Passes the method itself rather than a list, so the autocomplete names are worked out
        // again from whatever sample data the document holds at the time.
        Props.FieldNames = ColumnNames;

        DocProps.Changed += key =>
        {
            // Sheet/stock layout changes can change the canvas size and per-page count itself.
            Canvas.InvalidateMeasure();
            Canvas.InvalidateVisual();
            Commit("doc:" + key);
            UpdateStatus();
        };
        DocProps.FieldNames = ColumnNames;

        // Keeps the toolbar Undo and Redo buttons enabled or disabled to match the undo history
        // after every commit, undo, redo or reset.
        _undo.Changed += (_, _) =>
        {
            UndoButton.IsEnabled = _undo.CanUndo;
            RedoButton.IsEnabled = _undo.CanRedo;
        };

        PreviewKeyDown += OnKey;

        // Widths under 50 are treated as a layout that has not settled yet. The first real size
        // always fits the label to the window, and later sizes refit only while automatic fitting
        // is on.
        Scroller.SizeChanged += (_, _) =>
        {
            if (Scroller.ActualWidth < 50) return;
            if (_firstLayout) { _firstLayout = false; ZoomFit(); }
            else if (_autoFit) ZoomFit();
        };
        SizeChanged += (_, _) => ApplyResponsiveLayout();

        // Open the last label used, or the sample.
        LabelDocument? doc = null;
        long? id = null;
        // Reopens the template id stored under the last-template setting. A missing, unparsable or
        // failing template is ignored, and the built-in shelf-edge sample is loaded instead, with
        // no template id.
        if (long.TryParse(AppServices.Db.GetSetting("designer_last_template"), out var last))
        {
            try
            {
                doc = AppServices.Db.LoadTemplate(last);
                if (doc is not null) id = last;
            }
            catch { }
        }
        Load(doc ?? BuiltInTemplates.ShelfEdge(), id, true);
    }

    // ---------- columns used for autocomplete ----------
    private IEnumerable<string> ColumnNames() =>
        TableReader.ParseCsv(_doc.SampleData ?? "").Columns
            .Concat(Product.StandardFields)
            .Concat(FieldContext.BusinessFieldNames)
            .Concat(PackCalculator.LabelFields)
            .Concat(WeighProduct.Fields)
            .Distinct(StringComparer.OrdinalIgnoreCase);

    // ---------- document lifecycle ----------
    public void Load(LabelDocument doc, long? templateId, bool markSaved)
    {
        // Replaces the open document and rebuilds all state that depends on it. With markSaved
        // false, `_savedJson` is null, so the document counts as dirty until it is saved.
        _doc = doc;
        _templateId = templateId;
        _savedJson = markSaved ? doc.ToJson() : null;
        Canvas.Document = doc;
        // The undo history restarts from this document, so undo cannot go back to a design that
        // was open earlier.
        _undo.Reset(doc);
        // The sample-data box is written under `_syncing`, so DataBox_TextChanged does not commit
        // the load as an edit or write the text back into the document.
        _syncing = true; DataBox.Text = doc.SampleData ?? ""; _syncing = false;
        ReloadRows();
        BuildDocProps();
        OnSelectionChanged();
        RefreshLayers();
        // While the first layout is still pending, the scroller's first SizeChanged does the fit
        // instead.
        if (!_firstLayout) ZoomFit();
        UpdateStatus();
        TitleChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Commit(string key)
    {
        // Every edit path ends here. It stores a snapshot under the given key and raises
        // TitleChanged, so the dirty marker in the title updates.
        _undo.Commit(_doc, key);
        TitleChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>An undo or redo replaces the document object, so everything
    /// holding a reference to it has to be repointed — otherwise the canvas
    /// keeps drawing the state it had and the properties panel still edits it.</summary>
    private void ApplyUndoState(LabelDocument? d)
    {
        if (d is null) return;
        // The selection ids are copied before the document is swapped. Afterwards only ids that
        // still exist in the restored document are selected again, so elements that an undo
        // removed or added do not stay selected.
        var before = Canvas.Selected.ToList();
        _doc = d;
        Canvas.Document = d;
        foreach (var id in before)
        {
            if (d.Elements.Any(e => e.Id == id)) Canvas.Selected.Add(id);
        }
        _syncing = true; DataBox.Text = d.SampleData ?? ""; _syncing = false;
        ReloadRows();
        BuildDocProps();
        OnSelectionChanged();
        RefreshLayers();
        UpdateStatus();
        TitleChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Returns false if the user cancels.</summary>
    public bool ConfirmDiscard()
    {
        // Yes saves and continues only if the save succeeds. No throws the changes away and
        // continues. Cancel, or closing the box, stops the caller.
        if (!IsDirty) return true;
        var r = MessageBox.Show(Window.GetWindow(this),
            $"Save changes to \"{_doc.Name}\" first?", "Unsaved changes",
            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (r == MessageBoxResult.Cancel) return false;
        return r != MessageBoxResult.Yes || Save();
    }

    public bool Save()
    {
        // A document without a template id has no database record to overwrite, so Save falls back
        // to Save As, which asks for a name.
        if (_templateId is null) return SaveAs();
        if (!Edition.RequireRegistered(Window.GetWindow(this))) return false;
        // Overwrites the existing record together with a 260-pixel-wide thumbnail. The document is
        // then marked clean and remembered as the label to reopen at the next start.
        AppServices.Db.SaveTemplate(_templateId, _doc,
            Rasterizer.Thumbnail(_doc, maxPx: 260));
        _savedJson = _doc.ToJson();
        AppServices.Db.SetSetting("designer_last_template", _templateId.ToString()!);
        TitleChanged?.Invoke(this, EventArgs.Empty);
        MainWindow.Toast($"Saved \"{_doc.Name}\"");
        return true;
    }

    public bool SaveAs()
    {
        if (!Edition.RequireRegistered(Window.GetWindow(this))) return false;
        // Suggests the current name for a design never saved, and the name plus " copy" for one
        // already saved. The dialog also returns an optional category through `cat`.
        var name = InputDialog.Ask(Window.GetWindow(this), "Save label as", "Label name",
            _templateId is null ? _doc.Name : _doc.Name + " copy",
            "Category (optional)", _doc.Category, out var cat);
        if (string.IsNullOrWhiteSpace(name)) return false;
        // Looks up the trimmed name. A record with this name other than the open one needs
        // confirmation to replace it. Saving under the open label's own name overwrites it without
        // asking.
        var existing = AppServices.Db.FindTemplateByName(name.Trim());
        if (existing is not null && existing != _templateId)
        {
            if (MessageBox.Show(Window.GetWindow(this),
                $"A label called \"{name}\" already exists. Replace it?", "Save as",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return false;
        }
        // The edition check for a new label runs only when no record by this name exists.
        // Replacing an existing record does not create a new label.
        if (existing is null && !Edition.CanSaveNewLabel(Window.GetWindow(this)))
            return false;
        _doc.Name = name.Trim();
        _doc.Category = string.IsNullOrWhiteSpace(cat) ? "General" : cat.Trim();
        // Passing `existing` overwrites the matched record, while null creates a new one. The
        // returned id becomes the open template, so Save As under a new name leaves the old record
        // as it was and continues on the copy.
        _templateId = AppServices.Db.SaveTemplate(existing, _doc,
            Rasterizer.Thumbnail(_doc, maxPx: 260));
        _savedJson = _doc.ToJson();
        AppServices.Db.SetSetting("designer_last_template", _templateId.ToString()!);
        // Rebuilt so the Label setup tab shows the new name and category.
        BuildDocProps();
        TitleChanged?.Invoke(this, EventArgs.Empty);
        MainWindow.Toast($"Saved \"{_doc.Name}\"");
        return true;
    }

    public void OpenTemplate(long id)
    {
        // A template id that no longer loads is ignored, and the open design stays as it is.
        var d = AppServices.Db.LoadTemplate(id);
        if (d is null)
            return;

        Load(d, id, true);
        AppServices.Db.SetSetting("designer_last_template", id.ToString()!);
    }

    public void OpenFile(string path)
    {
        try
        {
            // A file opens with no template id and not marked saved, so the first Save asks for a
            // name and creates a new record. Any read error is shown in a message box, and the
            // current document is kept.
            Load(TemplateSync.ReadFile(path), null, markSaved: false);
        }
        catch (Exception ex)
        {
            MessageBox.Show(Window.GetWindow(this), "This file cannot be opened: " + ex.Message,
                "Open label", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void New_Click(object sender, RoutedEventArgs e) => DoNew();

    private void DoNew()
    {
        // Runs the unsaved-changes prompt before the template picker. A new design from the picker
        // opens dirty and without a template id.
        if (!ConfirmDiscard()) return;
        var doc = TemplatePickerWindow.PickNew(Window.GetWindow(this));
        if (doc is not null) Load(doc, null, false);
    }

    private void Open_Click(object sender, RoutedEventArgs e) => DoOpen();

    private void DoOpen()
    {
        if (!ConfirmDiscard()) return;
        var id = TemplatePickerWindow.PickSaved(Window.GetWindow(this), "Open a saved label");
        if (id is { } tid) OpenTemplate(tid);
    }

    private void Save_Click(object sender, RoutedEventArgs e) => Save();
    private void SaveAs_Click(object sender, RoutedEventArgs e) => SaveAs();

    private void FileMenu_Click(object sender, RoutedEventArgs e)
    {
        // The menu is built fresh each time the File button is pressed, placed under that button,
        // and opened at once.
        var menu = new ContextMenu { PlacementTarget = FileMenuButton };
        menu.Items.Add(Item("Import label file (.plabel)…", ImportFile));
        menu.Items.Add(Item("Export label file (.plabel)…", ExportFile));
        menu.Items.Add(Item(ProName("Import ZPL file (.zpl / .prn)…"), ImportZpl));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item(ProName("Print courier labels from PDF…"), () =>
        {
            if (Edition.RequirePro(Window.GetWindow(this), "Courier labels from PDF"))
                Dialogs.PdfLabelsWindow.Show(Window.GetWindow(this));
        }));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item("Export preview picture (.png)…", ExportPng));
        menu.Items.Add(Item("Save printer file (.prn)…", SavePrn));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item("Delete this label…", DeleteTemplate));
        menu.IsOpen = true;
    }

    /// <summary>
    /// When the edition is not Pro, appends a marker to the menu text, so locked features are
    /// labelled before they are chosen.
    /// </summary>
    private static string ProName(string text) => Edition.IsPro ? text : text + "   (Pro)";

    private MenuItem IconItem(string header, string iconKey, Action a, string? gesture = null)
    {
        var m = Item(header, a, gesture);
        m.Icon = new System.Windows.Controls.Image
        {
            Source = (ImageSource)FindResource(iconKey),
            Width = 16,
            Height = 16
        };

        return m;
    }

    /// <summary>
    /// Makes a menu item that calls the given action on click. The optional gesture text only shows
    /// the shortcut and does not bind any key.
    /// </summary>
    private static MenuItem Item(string header, Action a, string? gesture = null)
    {
        var m = new MenuItem { Header = header, InputGestureText = gesture ?? "" };
        m.Click += (_, _) => a();
        return m;
    }

    private void ImportFile()
    {
        // The unsaved-changes prompt comes before the file dialog, so cancelling it leaves the
        // current design untouched.
        if (!ConfirmDiscard()) return;
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "SelnoVex Designer Pro files (*.plabel)|*.plabel|All files|*.*"
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) == true)
            OpenFile(dlg.FileName);
    }

    private void ImportZpl()
    {
        // The edition check runs before the discard prompt, so someone without Pro is never asked
        // about unsaved changes for an import they cannot use.
        if (!Edition.RequirePro(Window.GetWindow(this), "Opening ZPL files")) return;
        if (!ConfirmDiscard()) return;
        var doc = ZplImportWindow.Show(Window.GetWindow(this));
        if (doc is not null) Load(doc, null, false);
    }

    private void ExportFile()
    {
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "SelnoVex Designer Pro files (*.plabel)|*.plabel",
            FileName = TemplateSync.SafeFileName(_doc.Name) + ".plabel"
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        TemplateSync.WriteFile(dlg.FileName, _doc);
        MainWindow.Toast("Label file saved");
    }

    private void ExportPng()
    {
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "PNG picture (*.png)|*.png",
            FileName = TemplateSync.SafeFileName(_doc.Name) + ".png"
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        // Renders the design filled with the data row shown in the preview, so the picture matches
        // the canvas. The PNG is written to a file created or overwritten at the chosen path.
        var bmp = Rasterizer.RenderSmooth(_doc, CurrentRow, 1, 300);
        var enc = new PngBitmapEncoder();
        enc.Frames.Add(BitmapFrame.Create(bmp));
        using var s = File.Create(dlg.FileName);
        enc.Save(s);
        MainWindow.Toast("Picture saved");
    }

    /// <summary>
    /// Async void because it is called as a menu action. It builds the same job as batch printing
    /// and writes the printer bytes for the default printer's language, or for a new default
    /// profile when no printer is set.
    /// </summary>
    private async void SavePrn()
    {
        if (!Edition.CanPrintDesign(Window.GetWindow(this), _doc))
            return;
        var printer = AppServices.DefaultPrinter() ?? new PrinterProfile();
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "Printer file (*.prn)|*.prn",
            FileName = TemplateSync.SafeFileName(_doc.Name) + ".prn"
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        var bytes = await PrintService.BuildFileAsync(MakeJob(), printer, new List<string>());
        File.WriteAllBytes(dlg.FileName, bytes);
        MainWindow.Toast($"Saved {printer.Language} printer file");
    }

    /// <summary>
    /// The design is cloned, so edits made while a print window is open do not change the job. With
    /// no sample rows the quantity list holds a single 1, otherwise there is one label per row.
    /// CounterService supplies the counter start from the template and document.
    /// </summary>
    private PrintJob MakeJob() => new()
    {
        Design       = _doc.Clone(),
        Rows         = _rows.Select(r => (IReadOnlyDictionary<string, string>)r).ToList(),
        Quantities   = _rows.Count == 0 ? new List<int> { 1 } : _rows.Select(_ => 1).ToList(),
        TemplateId   = _templateId,
        CounterStart = CounterService.Next(_templateId, _doc)
    };

    private void Print_Click(object sender, RoutedEventArgs e) => DoPrint();

    /// <summary>One label from the current design, using the data row on screen.</summary>
    public void DoPrint()
    {
        if (!Edition.CanPrintDesign(Window.GetWindow(this), _doc))
            return;
        // Asks for the counter start first. A null answer means the user cancelled, so nothing
        // prints.
        var wanted = CounterService.Ask(Window.GetWindow(this), _templateId, _doc);
        if (wanted is null)
            return;
        // The quick print window gets a clone of the design and the row on screen. If the user
        // picks batch printing there, the batch window opens after it closes.
        var w = new QuickPrintWindow(_doc.Clone(), CurrentRow, _templateId, wanted.Value)
        {
            Owner = Window.GetWindow(this)
        };
        w.ShowDialog();
        if (w.WantsBatch) DoPrintBatch();
    }

    /// <summary>A whole run from the flat file: one label or carton per data row, with quantities and stickers.</summary>
    public void DoPrintBatch()
    {
        // Batch printing is a Pro feature. Its job is built from every sample row by MakeJob.
        if (!Edition.RequirePro(Window.GetWindow(this), "Print with data: several products or rows from Excel or CSV in one go"))
            return;
        new PrintWindow(MakeJob()) { Owner = Window.GetWindow(this) }.ShowDialog();
    }

    private void PrintBatch_Click(object sender, RoutedEventArgs e) => DoPrintBatch();

    /// <summary>
    /// Rebuilds everything that holds theme brushes or unit-based text. The unit combo is set again
    /// under `_unitSync`, so this does not fire UnitBox_Changed back into another refresh.
    /// </summary>
    public void RefreshTheme()
    {
        Canvas.InvalidateVisual();
        OnSelectionChanged();      // rebuild the properties panel's themed brushes
        BuildDocProps();
        UpdateStatus();            // the size readout is unit-dependent too
        _unitSync = true;
        UnitBox.SelectedIndex = (int)Units.Current;
        _unitSync = false;
    }

    private void UnitBox_Changed(object s, SelectionChangedEventArgs e)
    {
        // Ignores programmatic changes and items without a string tag. The tag is parsed into a
        // unit, saved app-wide, and the main window is asked to refresh.
        if (_unitSync || UnitBox.SelectedItem is not ComboBoxItem { Tag: string tag }) return;
        AppServices.SetUnits(Units.Parse(tag));
        (Window.GetWindow(this) as MainWindow)?.OnThemeChanged();   // refresh everything
    }

    private void DeleteTemplate()
    {
        // A saved label is deleted from the database after confirmation, and the startup setting
        // is cleared if it points at that id. An unsaved label only needs a confirmation.
        if (_templateId is { } tid)
        {
            if (MessageBox.Show(Window.GetWindow(this), $"Delete the saved label \"{_doc.Name}\" for good?\n\nPrint history keeps its own copy for reprints.",
                "Delete label", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            AppServices.Db.DeleteTemplate(tid);
            if (AppServices.Db.GetSetting("designer_last_template") == tid.ToString()) AppServices.Db.SetSetting("designer_last_template", "");
            MainWindow.Toast($"Deleted \"{_doc.Name}\"");
        }
        else
        {
            // Expected way to throw away something nobody saved: an empty label.
            if (MessageBox.Show(Window.GetWindow(this), $"\"{_doc.Name}\" is not saved. Close it and start a blank label?",
                "Delete label", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
        }
        // The replacement blank label keeps the old label's width, height, gap, print target,
        // sheet layout and resolution, so the user stays on the same stock. It is loaded as clean,
        // with no template id.
        var blank = new LabelDocument
        {
            Name = "Untitled label",
            Stock = new LabelStock { WidthMm = _doc.Stock.WidthMm, HeightMm = _doc.Stock.HeightMm, GapMm = _doc.Stock.GapMm }
        };
        blank.Target = _doc.Target;
        blank.Sheet = _doc.Sheet;
        blank.Dpi = _doc.Dpi;
        Load(blank, null, true);
    }

    private void DeleteTemplate_Click(object sender, RoutedEventArgs e) => DeleteTemplate();

    // ---------- undo / clipboard ----------
    private void Undo_Click(object sender, RoutedEventArgs e) => ApplyUndoState(_undo.Undo());
    private void Redo_Click(object sender, RoutedEventArgs e) => ApplyUndoState(_undo.Redo());

    private void Copy_Click(object sender, RoutedEventArgs e) => CopySel();
    private void CopySel()
    {
        var sel = Canvas.SelectedElements.ToList();
        if (sel.Count == 0) return;
        // Copying replaces the whole clipboard. An empty selection leaves the previous clipboard
        // in place.
        _clipboard = sel.Select(x => System.Text.Json.JsonSerializer.Serialize(x, LabelDocument.JsonOptions)).ToList();
    }

    private void Cut_Click(object sender, RoutedEventArgs e) { CopySel(); DeleteSel(); }
    private void Paste_Click(object sender, RoutedEventArgs e) => PasteClip(2);

    /// <summary>
    /// Each pasted element gets a new id and is shifted by offset millimetres on both axes.
    /// Elements that shared a group id share one new group id, so a pasted group stays grouped but
    /// is separate from the original group.
    /// </summary>
    private void PasteClip(double offset)
    {
        if (_clipboard.Count == 0) return;
        var groupMap = new Dictionary<string, string>();          // keep grouping intact
        var created = new List<LabelElement>();
        foreach (var json in _clipboard)
        {
            var e = System.Text.Json.JsonSerializer.Deserialize<LabelElement>(json, LabelDocument.JsonOptions)!;
            e.Id = LabelElement.NewId();
            e.X += offset; e.Y += offset;
            if (!string.IsNullOrEmpty(e.GroupId))
            {
                if (!groupMap.TryGetValue(e.GroupId, out var g))
                    groupMap[e.GroupId] = g = LabelElement.NewId();
                e.GroupId = g;
            }
            _doc.Elements.Add(e);
            created.Add(e);
        }
        // The clipboard is replaced with the pasted copies, so each later paste is offset from the
        // last one. For example, copying an element at X 10 and pasting twice places copies at 12
        // and then 14.
        _clipboard = created.Select(x => System.Text.Json.JsonSerializer.Serialize(x, LabelDocument.JsonOptions)).ToList();
        Canvas.SelectOnly(created);
        AfterStructureChange("paste");
    }

    private void Duplicate_Click(object sender, RoutedEventArgs e)
    {
        // Duplicate goes through the shared clipboard, so it also replaces whatever was copied
        // before.
        CopySel();
        PasteClip(2);
    }

    private void Delete_Click(object sender, RoutedEventArgs e) => DeleteSel();
    private void DeleteSel()
    {
        // Locked elements are left in the document but are still deselected. Clearing the
        // selection by hand means the properties panel has to be rebuilt here.
        var sel = Canvas.Selected.ToHashSet();
        if (sel.Count == 0) return;
        _doc.Elements.RemoveAll(x => sel.Contains(x.Id) && !x.Locked);
        Canvas.Selected.Clear();
        OnSelectionChanged();
        AfterStructureChange("delete");
    }

    /// <summary>
    /// Shared finish for structural edits. The fresh Guid appended to the key makes each such
    /// commit key different, unlike the nudge and property keys, which repeat.
    /// </summary>
    private void AfterStructureChange(string key)
    {
        Canvas.InvalidateVisual();
        RefreshLayers();
        Props.RefreshValues();
        Commit(key + Guid.NewGuid());
        UpdateStatus();
    }

    // ---------- adding elements ----------
    private void Add_Click(object sender, RoutedEventArgs e)
    {
        // Reads the element kind from the button's Tag. The weighing kinds need Pro, and without
        // Pro a "date" request becomes a plain date with no use-by offset.
        var kind = (string)((Button)sender).Tag;
        // The weigh-and-sell elements only mean something in a shop with scales.
        if ((kind == "weight" || kind == "total" || kind == "scalebarcode" || kind == "emark")
            && !Edition.RequirePro(Window.GetWindow(this), "Weight, pack price and till barcode from a scale"))
            return;
        // The use-by date is kept for Pro; everyone else gets a plain date.
        if (kind == "date" && !Edition.IsPro) kind = "plaindate";
        var W = _doc.Stock.WidthMm;
        var H = _doc.Stock.HeightMm;
        // The margin is a tenth of the label size, capped at 2 mm and rounded to 0.1. For example,
        // a 15 mm wide label gets 1.5 mm, and a 50 mm label gets 2 mm.
        double m = Math.Round(Math.Min(2, W / 10), 1);
        double my = Math.Round(Math.Min(2, H / 10), 1);
        // A table asks its rows and columns, then fills the label inside the margins.
        if (kind == "table")
        {
            int rows = 3, cols = 2;
            if (!FormWindow.Show(Window.GetWindow(this), "Add table",
                    [pi("rows", "Table", "Rows", () => rows, v => rows = v, 1, 30),
                     pi("cols", "Table", "Columns", () => cols, v => cols = v, 1, 12)])) return;
            var cells = TableBuilder.Build(m, my, W - 2 * m, H - 2 * my, new TableBuilder.Options(rows, cols));
            _doc.Elements.AddRange(cells);
            Canvas.SelectOnly(cells);
            AfterStructureChange("add");
            RightTabs.SelectedIndex = 0;
            return;
        }

        // Default sizes are capped so each element fits inside the margins. For example, on a 50 ×
        // 30 mm label, text is min(30, 50 − 4) = 30 mm wide. The icon and image kinds open pickers
        // and return null if cancelled, and unknown tags also return null.
        LabelElement? el = kind switch
        {
            "text" => new TextElement { Name = "Text", Text = "New text", X = m, Y = my,
                W = Math.Min(30, W - 2 * m), H = 6, FontSizePt = 10 },
            "price" => new TextElement { Name = "Price", Text = "{price|money}", X = m, Y = my,
                W = Math.Min(30, W - 2 * m), H = 10, FontSizePt = 24, Bold = true,
                Align = TextAlign.Right, VAlign = VerticalAlign.Middle },
            "barcode" => new BarcodeElement { Name = "Barcode", Data = "{barcode}",
                Symbology = Symbology.Code128, X = m, Y = my,
                W = Math.Min(34, W - 2 * m), H = Math.Min(14, H - 2 * my), ModuleDots = 2 },
            "qr" => new BarcodeElement { Name = "QR code", Data = "https://shop.example",
                Symbology = Symbology.QRCode, X = m, Y = my,
                W = Math.Min(16, Math.Min(W, H) - 4), H = Math.Min(16, Math.Min(W, H) - 4), ShowText = false },
            "plaindate" => new TextElement { Name = "Date", Text = "Date: {today|dd/MM/yyyy}",
                X = m, Y = my, W = Math.Min(36, W - 2 * m), H = 5, FontSizePt = 9, Bold = true },
            "date" => new TextElement { Name = "Use by", Text = "Use by: {today+3|dd/MM/yyyy}",
                X = m, Y = my, W = Math.Min(36, W - 2 * m), H = 5, FontSizePt = 9, Bold = true },
            "icon" => PickIcon(m, my),
            "counter" => new TextElement { Name = "Counter", Text = "No. {counter|00000}",
                X = m, Y = my, W = Math.Min(30, W - 2 * m), H = 5, FontSizePt = 9 },
            "weight" => new TextElement { Name = "Net weight", Text = "{net_weight}",
                X = m, Y = my, W = Math.Min(24, W - 2 * m), H = 7, FontSizePt = 12, Bold = true,
                VAlign = VerticalAlign.Middle },
            "total" => new TextElement { Name = "Pack price", Text = "{total_price}",
                PrintIfField = "total_price", X = m, Y = my,
                W = Math.Min(24, W - 2 * m), H = 9, FontSizePt = 18, Bold = true,
                Align = TextAlign.Right, VAlign = VerticalAlign.Middle },
            "scalebarcode" => new BarcodeElement { Name = "Price barcode", Data = "{scale_barcode}",
                PrintIfField = "scale_barcode",
                Symbology = Symbology.Code128, X = m, Y = my,
                W = Math.Min(40, W - 2 * m), H = Math.Min(15, H - 2 * my), ModuleDots = 2 },
            "emark" => new TextElement { Name = "℮ mark", Text = "{estimark}", PrintIfField = "estimark",
                FontFamily = "Segoe UI Symbol", X = m, Y = my, W = 5, H = Math.Min(6, H - 2 * my),
                FontSizePt = 12, Fit = TextFit.None, VAlign = VerticalAlign.Middle },
            "rect" => new ShapeElement { Name = "Box", Shape = ShapeKind.Rectangle, X = m, Y = my,
                W = Math.Min(20, W - 2 * m), H = Math.Min(10, H - 2 * my), StrokeMm = 0.3 },
            "ellipse" => new ShapeElement { Name = "Circle", Shape = ShapeKind.Ellipse, X = m, Y = my,
                W = 10, H = 10, StrokeMm = 0.3 },
            "line" => new ShapeElement { Name = "Line", Shape = ShapeKind.Line, X = m, Y = my,
                W = Math.Max(5, W - 2 * m), H = 0.3, StrokeMm = 0.3 },
            "image" => PickImage(m, my),
            _ => null
        };
        // A cancelled picker or an unknown kind adds nothing. Otherwise the new element becomes
        // the only selection, and the Properties tab is shown so it can be edited.
        if (el is null) return;
        _doc.Elements.Add(el);
        Canvas.SelectOnly(new[] { el });
        AfterStructureChange("add");
        RightTabs.SelectedIndex = 0;
    }

    /// <summary>
    /// Matches "{counter" without the closing brace, case-insensitively, so a formatted placeholder
    /// such as "{counter|00000}" also counts.
    /// </summary>
    private static bool UsesCounter(LabelElement e) =>
        e is TextElement t && (t.Text?.Contains("{counter", StringComparison.OrdinalIgnoreCase) ?? false) ||
        e is BarcodeElement b && (b.Data?.Contains("{counter", StringComparison.OrdinalIgnoreCase) ?? false);

    /// <summary>Where the counter stands, per printer, and how it moves.</summary>
    private void Counter_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing unless the counter dialog reports that it saved a change.
        if (!CounterWindow.Edit(Window.GetWindow(this), _doc, _templateId)) return;
        Props.RefreshValues();
        Canvas.InvalidateVisual();
        Commit("counter");
        UpdateStatus();
    }

    private IconElement? PickIcon(double x, double y)
    {
        var key = IconPickerWindow.Choose(Window.GetWindow(this));
        if (key is null) return null;
        // The icon is square. Its side is the free room inside the margins, kept between 4 and 12
        // mm. For example, a 15 × 10 mm label with margins 1.5 and 1.0 gives min(12, 12, 8) = 8
        // mm.
        double size = Math.Max(4, Math.Min(12, Math.Min(_doc.Stock.WidthMm - 2 * x, _doc.Stock.HeightMm - 2 * y)));
        return new IconElement { Name = IconLibrary.Find(key).Name, IconKey = key, X = x, Y = y, W = size, H = size };
    }

    private ImageElement? PickImage(double x, double y)
    {
        var data = ChooseImageBase64();
        if (data is null) return null;
        var bmp = Rendering.ImageCache.Decode(data);
        // Width is at most 20 mm, and height follows the picture's aspect ratio, capped by the
        // free height and never under 2 mm. For example, a 20 mm width and an 800 × 400 picture
        // give 10 mm. A picture that fails to decode is given a square box.
        double w = Math.Min(20, _doc.Stock.WidthMm - 2 * x);
        double h = bmp is null ? w : Math.Min(_doc.Stock.HeightMm - 2 * y,
            w * bmp.PixelHeight / Math.Max(1, bmp.PixelWidth));
        return new ImageElement { Name = "Image", ImageBase64 = data, X = x, Y = y, W = w, H = Math.Max(2, h) };
    }

    private string? ChooseImageBase64()
    {
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Pictures|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|All files|*.*"
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return null;
        try
        {
            // OnLoad reads the whole file during EndInit, so the file is released before the
            // picture is used.
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;              // release the file at once
            bi.UriSource = new Uri(dlg.FileName);
            bi.EndInit();
            BitmapSource src = bi;
            // Shrink very large originals: printing only needs the dots the label can use.
            if (Math.Max(bi.PixelWidth, bi.PixelHeight) > 1600)
            {
                // Scales the longest side down to 1600 pixels, keeping proportions. For example,
                // 4000 × 3000 gives a factor of 0.4 and a result of 1600 × 1200.
                double s = 1600.0 / Math.Max(bi.PixelWidth, bi.PixelHeight);
                src = new TransformedBitmap(bi, new ScaleTransform(s, s));
            }
            // Every format is re-encoded as PNG and stored as base64 inside the element, so the
            // design does not depend on the original file. Any load or encode error shows a
            // message and returns null.
            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(src));
            using var ms = new MemoryStream();
            enc.Save(ms);
            return Convert.ToBase64String(ms.ToArray());
        }
        catch (Exception ex)
        {
            MessageBox.Show(Window.GetWindow(this), "This picture cannot be opened: " + ex.Message,
                "Image", MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }
    }

    private void ChangeImage_Click(object sender, RoutedEventArgs e)
    {
        // Only the first selected element is checked. If it is not a picture, or the user cancels
        // the dialog, nothing changes.
        if (Canvas.SelectedElements.FirstOrDefault() is not ImageElement img) return;
        var data = ChooseImageBase64();
        if (data is null) return;
        img.ImageBase64 = data;
        AfterStructureChange("image");
    }

    // ---------- alignment etc. ----------
    private List<LabelElement> Movable => Canvas.SelectedElements.Where(x => !x.Locked).ToList();

    private void Align_Click(object sender, RoutedEventArgs e)
        => Align((string)((Button)sender).Tag);

    /// <summary>
    /// A single element aligns to the label's own edges, and several align to the bounding box
    /// around them. For example, with one 20 mm element on a 50 mm label, centring across gives X =
    /// 25 − 10 = 15. Positions are rounded to 0.01 mm.
    /// </summary>
    private void Align(string how)
    {
        var el = Movable;
        if (el.Count == 0) return;
        double L = 0, T = 0, R, B;
        if (el.Count == 1) { R = _doc.Stock.WidthMm; B = _doc.Stock.HeightMm; }
        else
        {
            L = el.Min(x => x.X); T = el.Min(x => x.Y);
            R = el.Max(x => x.X + x.W); B = el.Max(x => x.Y + x.H);
        }
        foreach (var x in el)
        {
            switch (how)
            {
                case "left": x.X = L; break;
                case "right": x.X = R - x.W; break;
                case "hcenter": x.X = (L + R) / 2 - x.W / 2; break;
                case "top": x.Y = T; break;
                case "bottom": x.Y = B - x.H; break;
                case "vcenter": x.Y = (T + B) / 2 - x.H / 2; break;
            }
            x.X = Math.Round(x.X, 2); x.Y = Math.Round(x.Y, 2);
        }
        AfterStructureChange("align");
    }

    private void Distribute(bool horizontal)
    {
        var el = Movable;
        if (el.Count < 3) { MainWindow.Toast("Select three or more elements to space them evenly"); return; }
        // The outermost elements stay in place, and the leftover space is split evenly between
        // neighbours. For example, widths of 10 at X 0, 15 and 40 give a span of 50, a gap of (50
        // − 30) / 2 = 10, and new X values 0, 20 and 40.
        el = (horizontal ? el.OrderBy(x => x.X) : el.OrderBy(x => x.Y)).ToList();
        double start = horizontal ? el[0].X : el[0].Y;
        double end = (horizontal ? el[^1].X + el[^1].W : el[^1].Y + el[^1].H);
        double used = el.Sum(x => horizontal ? x.W : x.H);
        double gap = (end - start - used) / (el.Count - 1);
        double pos = start;
        foreach (var x in el)
        {
            if (horizontal) { x.X = Math.Round(pos, 2); pos += x.W + gap; }
            else { x.Y = Math.Round(pos, 2); pos += x.H + gap; }
        }
        AfterStructureChange("distribute");
    }

    private void SameSize(bool width)
    {
        var el = Movable;
        if (el.Count < 2) return;
        // The reference size comes from the first selected element even when that element is
        // locked, while only unlocked elements are resized.
        var first = Canvas.SelectedElements.First();
        foreach (var x in el)
        {
            if (width) x.W = first.W; else x.H = first.H;
        }
        AfterStructureChange("samesize");
    }

    /// <summary>
    /// True only for two or more elements that all carry the same non-empty group id. The Group
    /// command is hidden or disabled in that case, because grouping would change nothing.
    /// </summary>
    private static bool IsOneGroup(List<LabelElement> sel) =>
        sel.Count >= 2 && !string.IsNullOrEmpty(sel[0].GroupId) &&
        sel.All(x => x.GroupId == sel[0].GroupId);

    /// <summary>Icon-and-label button used in the properties panel.</summary>
    private Button ToolButton(string iconKey, string text, Action click)
    {
        var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        panel.Children.Add(new System.Windows.Controls.Image
        {
            Source = (ImageSource)FindResource(iconKey),
            Width = 18,
            Height = 18,
            Margin = new Thickness(0, 0, 6, 0)
        });
        panel.Children.Add(new TextBlock { Text = text });
        var button = new Button { Margin = new Thickness(0, 0, 6, 6), Padding = new Thickness(10, 5, 10, 5), Content = panel };
        button.Click += (_, _) => click();
        return button;
    }

    private void Group_Click(object sender, RoutedEventArgs e) => Group();
    private void Ungroup_Click(object sender, RoutedEventArgs e) => Ungroup();

    /// <summary>
    /// Every selected element gets one new group id, replacing any group it had before, so grouping
    /// also merges existing groups.
    /// </summary>
    private void Group()
    {
        var sel = Canvas.SelectedElements.ToList();
        if (sel.Count < 2) return;
        var gid = LabelElement.NewId();
        foreach (var x in sel) x.GroupId = gid;
        AfterStructureChange("group");
        OnSelectionChanged();
    }

    private void Ungroup()
    {
        foreach (var x in Canvas.SelectedElements) x.GroupId = null;
        AfterStructureChange("ungroup");
        OnSelectionChanged();
    }

    private void ToggleLock()
    {
        var sel = Canvas.SelectedElements.ToList();
        if (sel.Count == 0) return;
        // If any selected element is unlocked, all are locked. Otherwise all are unlocked.
        // ToggleHide works the same way with visibility: any hidden element means all become
        // visible.
        bool any = sel.Any(x => !x.Locked);
        foreach (var x in sel) x.Locked = any;
        AfterStructureChange("lock");
    }

    private void ToggleHide()
    {
        var sel = Canvas.SelectedElements.ToList();
        if (sel.Count == 0) return;
        bool any = sel.Any(x => !x.Visible);
        foreach (var x in sel) x.Visible = any;
        AfterStructureChange("hide");
    }

    /// <summary>dir ±1 forward/back, toEnd: top/bottom.</summary>
    private void MoveLayer(int dir, bool toEnd = false)
    {
        var sel = Canvas.SelectedElements.ToList();
        if (sel.Count == 0) return;
        var list = _doc.Elements;
        if (toEnd)
        {
            // Moving to an end removes the selection and puts it back at the front or the back, in
            // selection order.
            list.RemoveAll(x => sel.Contains(x));
            if (dir > 0) list.AddRange(sel); else list.InsertRange(0, sel);
        }
        else
        {
            // Elements are visited from the far side of the move, and a swap is skipped when the
            // neighbour is also selected. This way a selected block moves as a whole instead of
            // swapping with itself. For example, in [A, B, C, D], moving B and C forward gives [A,
            // D, B, C].
            var seq = dir > 0 ? sel.OrderByDescending(list.IndexOf) : sel.OrderBy(list.IndexOf);
            foreach (var x in seq)
            {
                int i = list.IndexOf(x);
                int j = i + dir;
                if (j < 0 || j >= list.Count || sel.Contains(list[j])) continue;
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
        AfterStructureChange("order");
    }

    private void LayerUp_Click(object sender, RoutedEventArgs e) => MoveLayer(1);
    private void LayerDown_Click(object sender, RoutedEventArgs e) => MoveLayer(-1);
    private void Lock_Click(object sender, RoutedEventArgs e) => ToggleLock();
    private void Hide_Click(object sender, RoutedEventArgs e) => ToggleHide();

    private ContextMenu ArrangeMenu()
    {
        var m = new ContextMenu();
        m.Items.Add(Item("Space evenly across", () => Distribute(true)));
        m.Items.Add(Item("Space evenly down", () => Distribute(false)));
        m.Items.Add(Item("Make same width", () => SameSize(true)));
        m.Items.Add(Item("Make same height", () => SameSize(false)));
        m.Items.Add(new Separator());
        m.Items.Add(Item("Centre on label across", () => CenterOnLabel(true)));
        m.Items.Add(Item("Centre on label down", () => CenterOnLabel(false)));
        m.Items.Add(new Separator());
        m.Items.Add(IconItem("Group", "ToolIconGroup", Group, "Ctrl+G"));
        m.Items.Add(IconItem("Ungroup", "ToolIconUngroup", Ungroup, "Ctrl+Shift+G"));
        m.Items.Add(Item("Lock / unlock", ToggleLock, "Ctrl+L"));
        m.Items.Add(Item("Show / hide", ToggleHide));
        m.Items.Add(new Separator());
        m.Items.Add(Item("Bring to front", () => MoveLayer(1, true), "Ctrl+Shift+]"));
        m.Items.Add(Item("Bring forward", () => MoveLayer(1), "Ctrl+]"));
        m.Items.Add(Item("Send backward", () => MoveLayer(-1), "Ctrl+["));
        m.Items.Add(Item("Send to back", () => MoveLayer(-1, true), "Ctrl+Shift+["));
        m.Items.Add(new Separator());
        m.Items.Add(Item("Rotate 90° clockwise", () => RotateSel(false), "Ctrl+R"));
        m.Items.Add(Item("Rotate 90° anticlockwise", () => RotateSel(true), "Ctrl+Shift+R"));
        return m;
    }

    private void CenterOnLabel(bool across)
    {
        var el = Movable;
        if (el.Count == 0) return;
        double l = el.Min(x => x.X), t = el.Min(x => x.Y);
        double r = el.Max(x => x.X + x.W), b = el.Max(x => x.Y + x.H);
        // Moves the whole selection by one offset, so the centre of its bounding box lands on the
        // label's centre line across or down. The spacing between elements is kept.
        double dx = across ? _doc.Stock.WidthMm / 2 - (l + r) / 2 : 0;
        double dy = across ? 0 : _doc.Stock.HeightMm / 2 - (t + b) / 2;
        foreach (var x in el) { x.X = Math.Round(x.X + dx, 2); x.Y = Math.Round(x.Y + dy, 2); }
        AfterStructureChange("center");
    }

    private void RotateSel() => RotateSel(false);
    private void RotateSel(bool anticlockwise)
    {
        var el = Movable;
        if (el.Count == 0) { MainWindow.Toast("Select an element to rotate"); return; }
        foreach (var x in el)
        {
            double cx = x.X + x.W / 2, cy = x.Y + x.H / 2;
            // Rotation values are treated as degrees. Clockwise adds 90 and anticlockwise adds
            // 270, both modulo 360, so for example 270 clockwise becomes 0.
            x.Rotation = (Rotation)(((int)x.Rotation + (anticlockwise ? 270 : 90)) % 360);
            (x.W, x.H) = (x.H, x.W);
            x.X = Math.Round(cx - x.W / 2, 2);
            x.Y = Math.Round(cy - x.H / 2, 2);
            x.X = Math.Round(Math.Clamp(x.X, 0, Math.Max(0, _doc.Stock.WidthMm - x.W)), 2);
            x.Y = Math.Round(Math.Clamp(x.Y, 0, Math.Max(0, _doc.Stock.HeightMm - x.H)), 2);
        }
        AfterStructureChange("rotate");
    }

    private void RotateLeft_Click(object sender, RoutedEventArgs e) => RotateSel(true);
    private void RotateRight_Click(object sender, RoutedEventArgs e) => RotateSel(false);

    private void ArrangeMenu_Click(object sender, RoutedEventArgs e)
    {
        var m = ArrangeMenu();
        m.PlacementTarget = ArrangeButton;
        m.IsOpen = true;
    }

    private void ShowCanvasMenu()
    {
        var m = new ContextMenu();
        // With nothing selected, the menu offers label-level actions. With a selection, it offers
        // editing, group and arrange actions. Paste is offered in both cases.
        bool items = Canvas.Selected.Count > 0;
        if (!items)
        {
            // Right-clicked the paper itself: label-level actions, since there is no selection.
            m.Items.Add(Item("Print this label…", DoPrint, "Ctrl+P"));
            m.Items.Add(Item("Print with data…", DoPrintBatch, "Ctrl+Shift+P"));
            m.Items.Add(new Separator());
            m.Items.Add(Item("Select all", () => Canvas.SelectOnly(_doc.Elements), "Ctrl+A"));
            m.Items.Add(Item("Delete this label…", DeleteTemplate));
            m.Items.Add(new Separator());
        }
        if (items)
        {
            m.Items.Add(Item("Cut", () => { CopySel(); DeleteSel(); }, "Ctrl+X"));
            m.Items.Add(Item("Copy", CopySel, "Ctrl+C"));
        }
        m.Items.Add(Item("Paste", () => PasteClip(2), "Ctrl+V"));
        if (items)
        {
            m.Items.Add(Item("Duplicate", () => { CopySel(); PasteClip(2); }, "Ctrl+D"));
            m.Items.Add(Item("Delete", DeleteSel, "Del"));
            m.Items.Add(new Separator());
            var sel = Canvas.SelectedElements.ToList();
            if (sel.Count >= 2 && !IsOneGroup(sel)) m.Items.Add(IconItem("Group", "ToolIconGroup", Group, "Ctrl+G"));
            if (sel.Any(x => !string.IsNullOrEmpty(x.GroupId))) m.Items.Add(IconItem("Ungroup", "ToolIconUngroup", Ungroup, "Ctrl+Shift+G"));
            var am = ArrangeMenu();
            var sub = new MenuItem { Header = "Arrange" };
            // An item can belong to only one menu at a time, so each item is removed from the new
            // arrange menu before it is added to the submenu. The list is copied first because the
            // loop changes the collection it walks.
            foreach (var mi in am.Items.Cast<object>().ToList()) { am.Items.Remove(mi); sub.Items.Add(mi); }
            m.Items.Add(sub);
        }
        m.PlacementTarget = Canvas;
        m.IsOpen = true;
    }

    // ---------- zoom ----------
    private void SetZoom(double z)
    {
        Canvas.Zoom = z;
        // Zoom is in screen pixels per millimetre, and 96 / 25.4 pixels per millimetre counts as
        // 100%. For example, a zoom of 7.56 shows as 200%.
        ZoomText.Text = $"{Math.Round(Canvas.Zoom / (96 / 25.4) * 100)}%";
    }

    private void ZoomFit()
    {
        _autoFit = true;
        // Subtracts a fixed allowance of 114 pixels from the scroller size, keeps at least 100,
        // and picks the smaller of the two scales. For example, an 800 × 600 scroller and a 50 ×
        // 30 mm label give min(686 / 50, 486 / 30) = 13.72, about 363%.
        double availW = Math.Max(100, Scroller.ActualWidth - 72 - 22 - 20);
        double availH = Math.Max(100, Scroller.ActualHeight - 72 - 22 - 20);
        SetZoom(Math.Min(availW / _doc.Stock.WidthMm, availH / _doc.Stock.HeightMm));
    }

    private void ZoomIn_Click(object sender, RoutedEventArgs e) { _autoFit = false; SetZoom(Canvas.Zoom * 1.25); }
    private void ZoomOut_Click(object sender, RoutedEventArgs e) { _autoFit = false; SetZoom(Canvas.Zoom / 1.25); }

    /// <summary>Fit the design window to whatever screen it is on: narrow or
    /// wide, tall or short. Side panels hide first and the toolbar drops its
    /// text labels, so the label itself always gets room; the toggles let the
    /// panels come back when there is space for all three.</summary>
    private void ApplyResponsiveLayout()
    {
        // Returns while the view has no width yet. Buttons under 1180 pixels wide lose the text
        // captions that start with a space, but styled captions and Print captions keep their
        // text.
        double w = ActualWidth;
        if (w <= 0) return;
        bool compactTools = w < 1180;
        foreach (var b in Toolbar.Children.OfType<System.Windows.Controls.Primitives.ButtonBase>())
        {
            if (b.Content is not StackPanel sp) continue;
            foreach (var t in sp.Children.OfType<TextBlock>().Where(
                t => t.Style is null && t.Text.StartsWith(" ") && !t.Text.Contains("Print")))
                t.Visibility = compactTools ? Visibility.Collapsed : Visibility.Visible;
        }
        // Panels: roomy screens get all three; anything narrower keeps the
        // label front and centre and the always-needed editor. The splitters
        // let each panel be sized when the window is.
        bool left = _userLeft ?? w >= 700;
        bool right = _userRight ?? w >= 820;
        SetCompactLeft(compactLeft: w < 1020);
        double rightWidth = w < 1020 ? Math.Min(_rightWidth, 270) : _rightWidth;

        LeftPanel.Visibility = left ? Visibility.Visible : Visibility.Collapsed;
        LeftSplitter.Visibility = left && !_compactLeft ? Visibility.Visible : Visibility.Collapsed;
        LeftCol.Width = new GridLength(left ? (_compactLeft ? 58 : _leftWidth) : 0);
        RightPanel.Visibility = right ? Visibility.Visible : Visibility.Collapsed;
        RightSplitter.Visibility = right ? Visibility.Visible : Visibility.Collapsed;
        RightCol.Width = new GridLength(right ? rightWidth : 0);
        LeftToggle.IsChecked = left;
        RightToggle.IsChecked = right;
    }

    /// <summary>Narrow the tool list to an icon strip (keeps every label in
    /// its tooltip). Below 1020 wide the add list would otherwise push the
    /// label into a sliver.</summary>
    private void SetCompactLeft(bool compactLeft)
    {
        // The dock's Tag marks that a layout has been applied once. The first call therefore
        // always runs, even when the requested state matches the initial false value, and later
        // calls with an unchanged state return early.
        if (compactLeft == _compactLeft && LeftDock.Tag is not null) return;
        _compactLeft = compactLeft;
        LeftDock.Tag = "set";
        LeftDock.Margin = compactLeft ? new Thickness(4, 6, 4, 6) : new Thickness(10, 6, 10, 10);
        AddTitle.Visibility = LayersTitle.Visibility = LayersList.Visibility = (compactLeft ? Visibility.Collapsed : Visibility.Visible);
        LayerButtons.Visibility = (compactLeft ? Visibility.Collapsed : Visibility.Visible);
        foreach (var b in AddPanel.Children.OfType<Button>())
        {
            // Only add buttons whose last child is a caption are changed. In compact mode the
            // caption hides, and its text moves into a tooltip such as "Add barcode".
            if (b.Content is not StackPanel sp || sp.Children.Count < 2) continue;
            if (sp.Children[^1] is not TextBlock tb) continue;
            tb.Visibility = compactLeft ? Visibility.Collapsed : Visibility.Visible;
            b.ToolTip = compactLeft ? "Add " + tb.Text.ToLowerInvariant() : null;
            // Icon alone: centre it in the narrow column.
            b.HorizontalContentAlignment = compactLeft ? System.Windows.HorizontalAlignment.Center : System.Windows.HorizontalAlignment.Left;
        }
    }

    private void PanelToggle_Click(object sender, RoutedEventArgs e)
    {
        // The user's choice wins over the automatic layout until the next resize.
        if (sender == LeftToggle) _userLeft = LeftToggle.IsChecked == true;
        else _userRight = RightToggle.IsChecked == true;
        ApplyResponsiveLayout();
    }

    private void Splitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
        // Remember the width the user dragged to, so the next resize keeps it.
        if (sender == LeftSplitter && !_compactLeft && LeftCol.ActualWidth > 0)
            _leftWidth = Math.Clamp(LeftCol.ActualWidth, 150, 400);
        if (sender == RightSplitter && RightCol.ActualWidth > 0)
            _rightWidth = Math.Clamp(RightCol.ActualWidth, 240, 560);
        ApplyResponsiveLayout();
    }
    private void ZoomFit_Click(object sender, RoutedEventArgs e) => ZoomFit();

    private void View_Changed(object sender, RoutedEventArgs e)
    {
        Canvas.ShowGrid = GridToggle.IsChecked == true;
        // One toggle drives snapping to both the grid and other elements.
        Canvas.SnapToGrid = Canvas.SnapToObjects = SnapToggle.IsChecked == true;
        Canvas.ShowPrintedLook = PrintedLookToggle.IsChecked == true;
        Canvas.InvalidateVisual();
    }

    // ---------- properties ----------
    private void OnSelectionChanged()
    {
        var el = Canvas.SelectedElements.ToList();
        // The Change picture button appears only when exactly one picture is selected.
        ChangeImageButton.Visibility = el.Count == 1 && el[0] is ImageElement
            ? Visibility.Visible : Visibility.Collapsed;
        if (el.Count == 0)
        {
            PropTitle.Text = "Nothing selected";
            Props.ShowMessage("Click an element on the label to edit it, or add one from the left.\n\nDrag to move. Drag a corner to resize (hold Shift to keep proportions). Select several elements, or a group, to resize them together from the outline's handles. Hold Alt to move freely without snapping. Arrow keys nudge by 0.5 mm (Shift: 5 mm). Sizes can be shown in mm, cm or inches (bottom right).\n\nLabel size, roll and sheet settings are on the Label setup tab.");
        }
        else if (el.Count == 1)
        {
            PropTitle.Text = el[0].Kind;
            // A single selection shows the element's own property fields, read from the object by
            // PropertyPanel.
            var fields = PropertyPanel.FromObject(el[0], "").ToList();
            if (el[0] is BarcodeElement bc)
            {
                // Quick picks for the fields a barcode usually carries.
                var data = fields.FirstOrDefault(f => f.Key == "Data");
                if (data is not null)
                {
                    data.Quick = new[]
                    {
                        ("Product barcode", "{barcode}"),
                        ("SKU", "{sku}"),
                        ("PLU", "{plu}"),
                        ("Till barcode (weight/price)", "{scale_barcode}"),
                        ("Type a number", "")
                    };
                    // The barcode data field is checked against the element's symbology, using the
                    // data row on screen, so placeholders are filled before validation.
                    data.Check = text => BarcodeService.Check(bc.Symbology, text, CurrentRow);
                }
            }
            if (UsesCounter(el[0]))
            {
                // Right next to the Text/Data box, where someone printing labels
                // one at a time will actually look.
                int at = fields.FindIndex(f => f.Key is "Text" or "Data");
                fields.Insert(at < 0 ? 0 : at + 1, new FieldDesc
                {
                    Key = "CounterSettings", Group = at < 0 ? "Content" : fields[at].Group,
                    Label = "Counter settings…",
                    Help = "Step, repetition, first number, prompt at print time, remember the last number",
                    Click = () => Counter_Click(this, new RoutedEventArgs()),
                    ButtonImage = (ImageSource)FindResource("AddIconCounter")
                });
            }
            Props.Show(fields);
        }
        else
        {
            PropTitle.Text = $"{el.Count} elements";
            Props.ShowMessage("Use the align buttons and the Arrange menu to line these up, space them evenly or lock them. Drag the handles on the outline to resize them all together: corners also scale the text (hold Shift to keep proportions). Group them to keep them together.");
            // Several selected elements get a message instead of fields, plus Group or Ungroup
            // buttons when those actions would change something.
            var buttons = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
            if (!IsOneGroup(el)) buttons.Children.Add(ToolButton("ToolIconGroup", "Group", Group));
            if (el.Any(x => !string.IsNullOrEmpty(x.GroupId))) buttons.Children.Add(ToolButton("ToolIconUngroup", "Ungroup", Ungroup));
            Props.Children.Add(buttons);
        }
        GroupButton.IsEnabled = el.Count >= 2 && !IsOneGroup(el);
        UngroupButton.IsEnabled = el.Any(x => !string.IsNullOrEmpty(x.GroupId));

        // The layers list is reselected to match the canvas under `_syncing`, so
        // Layers_SelectionChanged does not push the selection back to the canvas.
        _syncing = true;
        LayersList.SelectedItems.Clear();
        foreach (LayerItem li in LayersList.Items)
            if (Canvas.Selected.Contains(li.Element.Id)) LayersList.SelectedItems.Add(li);
        _syncing = false;
        Canvas.InvalidateVisual();
    }

    private void RefreshLayers()
    {
        _syncing = true;
        // Lists elements in reverse, so the front-most element is at the top of the list. Each
        // call builds new items, so the selection is copied over again from the canvas.
        LayersList.ItemsSource = _doc.Elements.AsEnumerable().Reverse()
            .Select(e => new LayerItem { Element = e }).ToList();
        foreach (LayerItem li in LayersList.Items)
            if (Canvas.Selected.Contains(li.Element.Id)) LayersList.SelectedItems.Add(li);
        _syncing = false;
    }

    private void Layers_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_syncing) return;
        // Selecting in the layers list replaces the canvas selection.
        Canvas.SelectOnly(LayersList.SelectedItems.Cast<LayerItem>().Select(l => l.Element));
    }

    private void BuildDocProps()
    {
        // The fields capture these Stock and Sheet objects when they are built. Whenever the
        // document gets new Stock or Sheet objects, this method must run again, or the fields
        // would edit the old objects.
        var st = _doc.Stock;
        var sh = _doc.Sheet;
        var fields = new List<FieldDesc>
        {
            new() { Key = "name", Group = "Label", Label = "Name",
                Get = () => _doc.Name,
                Set = v => { _doc.Name = (string)v!; TitleChanged?.Invoke(this, EventArgs.Empty); } },
            new() { Key = "cat", Group = "Label", Label = "Category",
                Get = () => _doc.Category,
                Set = v => _doc.Category = (string)v! },
            new() { Key = "target", Group = "Label", Label = "Print on",
                Type = typeof(PrintTarget),
                Get = () => _doc.Target,
                Help = "Thermal: straight to a label printer roll. A4: a normal office printer on A4 sticker sheets — the sheet layout below is worked out for you.",
                Set = v =>
                {
                    // ForTarget returns a document set up for the chosen target, and only its
                    // target, stock, sheet and resolution are copied in. The panel rebuild is
                    // queued, so it runs after this setter has returned.
                    var doc = _doc.ForTarget((PrintTarget)v!);
                    _doc.Target = doc.Target; _doc.Stock = doc.Stock; _doc.Sheet = doc.Sheet; _doc.Dpi = doc.Dpi;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BuildDocProps();
                        Canvas.InvalidateMeasure();
                        Canvas.InvalidateVisual(); UpdateStatus();
                    }));
                } },
            new() { Key = "lockstaff", Group = "Label", Label = "Staff can print but not edit", Type = typeof(bool),
                Get = () => _doc.LockedForStaff,
                Set = v => _doc.LockedForStaff = (bool)v! },
            ph("w", "Size", "Label width (mm)", () => st.WidthMm, v => st.WidthMm = v, 1, 5, 300),
            ph("h", "Size", "Label height (mm)", () => st.HeightMm, v => st.HeightMm = v, 1, 5, 500),
            ph("gap", "Size", "Gap between labels (mm)", () => st.GapMm, v => st.GapMm = v, 0.5, 0, 30,
               "The gap (or black mark) between labels down the roll."),
            ph("radius", "Size", "Corner radius (mm)", () => st.CornerRadiusMm, v => st.CornerRadiusMm = v, 0.5, 0, 20),
            pi("dpi", "Size", "Printer resolution (dpi)", () => _doc.Dpi, v => _doc.Dpi = v, 150, 600,
               "203 for most label printers, 300 for high-resolution models. Sets barcode bar widths in the preview."),
            pi("cols", "Multi-across rolls", "Labels across the roll", () => st.Columns, v => st.Columns = v, 1, 6,
               "For rolls with two or three labels side by side."),
            ph("cgap", "Multi-across rolls", "Gap across (mm)", () => st.ColumnGapMm, v => st.ColumnGapMm = v, 0.5, 0, 30),
            ph("lmargin", "Multi-across rolls", "Left margin (mm)", () => st.LeftMarginMm, v => st.LeftMarginMm = v, 0.5, 0, 50),
            new() { Key = "sheetfit", Group = "A4 / sticker sheets", HelpBelow = true,
                Label = $"Fit as many as possible ({SheetLayout.AutoFit(st, sh.PageWidthMm, sh.PageHeightMm, 8, 3).PerPage} per sheet)",
                Help = sh.Fits(st)
                    ? $"Now: {sh.PerPage} per sheet ({sh.Columns} × {sh.Rows}). Use this after changing the label size, or type your sticker sheet's measurements below."
                    : $"The labels no longer fit this layout, so printing works one out ({sh.For(st).PerPage} per sheet). Press to use it here.",
                Click = () =>
                {
                    // Replaces the sheet with an automatic fit on the current page size, commits
                    // straight away, then rebuilds the panel, because the captured `sh` is now the
                    // old sheet.
                    _doc.Sheet = SheetLayout.AutoFit(_doc.Stock, _doc.Sheet.PageWidthMm, _doc.Sheet.PageHeightMm, 8, 3);
                    Commit("sheetfit");
                    Dispatcher.BeginInvoke(new Action(() => { BuildDocProps(); UpdateStatus(); }));
                } },
            ph("pw", "A4 / sticker sheets", "Page width (mm)", () => sh.PageWidthMm, v => sh.PageWidthMm = v, 1, 50, 500),
            ph("ph", "A4 / sticker sheets", "Page height (mm)", () => sh.PageHeightMm, v => sh.PageHeightMm = v, 1, 50, 500),
            pi("scols", "A4 / sticker sheets", "Labels across", () => sh.Columns, v => sh.Columns = v, 1, 20),
            pi("srows", "A4 / sticker sheets", "Labels down", () => sh.Rows, v => sh.Rows = v, 1, 40),
            ph("stop", "A4 / sticker sheets", "Top margin (mm)", () => sh.TopMarginMm, v => sh.TopMarginMm = v, 0.1, 0, 100),
            ph("sleft", "A4 / sticker sheets", "Left margin (mm)", () => sh.LeftMarginMm, v => sh.LeftMarginMm = v, 0.1, 0, 100),
            ph("shp", "A4 / sticker sheets", "Across pitch (mm)", () => sh.HorizontalPitchMm,
               v => sh.HorizontalPitchMm = v, 0.1, 1, 300, "Distance from the left of one label to the left of the next."),
            ph("svp", "A4 / sticker sheets", "Down pitch (mm)", () => sh.VerticalPitchMm,
               v => sh.VerticalPitchMm = v, 0.1, 1, 300, "Distance from the top of one label to the top of the next."),
        };
        DocProps.Show(fields);
    }

    /// <summary>A number field in millimetres (or any decimal value).</summary>
    internal static FieldDesc ph(string key, string group, string label, Func<double> get, Action<double> set,
        double step = 0.5, double min = 0, double max = 1000, string? help = null) => new()
    {
        Key = key, Group = group, Label = label, Type = typeof(double),
        Get = () => get(),
        Set = v => set(Convert.ToDouble(v)),
        Step = step, Min = min, Max = max, Help = help
    };

    /// <summary>A whole-number field.</summary>
    internal static FieldDesc pi(string key, string group, string label, Func<int> get, Action<int> set,
        int min, int max, string? help = null) => new()
    {
        Key = key, Group = group, Label = label, Type = typeof(int),
        Get = () => get(),
        Set = v => set(Convert.ToInt32(v)),
        Step = 1, Min = min, Max = max, Help = help
    };

    /// <summary>
    /// Unless a preset says otherwise, it has one label across and a 2 mm corner radius. A preset
    /// with a Sheet counts as a sticker sheet for a page printer.
    /// </summary>
    private sealed record SizePreset(string Name, double W, double H, double Gap, int Cols = 1, double Radius = 2,
        SheetLayout? Sheet = null);

    /// <summary>Stock sizes most shops actually order.</summary>
    static readonly SizePreset[] Presets =
    {
        new("Roll 25 × 15 mm", 25, 15, 2),
        new("Roll 30 × 15 mm", 30, 15, 2),
        new("Roll 30 × 20 mm", 30, 20, 2),
        new("Roll 32 × 25 mm", 32, 25, 2),
        new("Roll 38 × 25 mm", 38, 25, 2),
        new("Roll 40 × 20 mm", 40, 20, 2),
        new("Roll 40 × 30 mm", 40, 30, 2),
        new("Roll 40 × 40 mm", 40, 40, 2),
        new("Roll 40 × 60 mm", 40, 60, 2),
        new("Roll 40 × 70 mm", 40, 70, 2),
        new("Roll 50 × 25 mm", 50, 25, 2),
        new("Roll 50 × 30 mm", 50, 30, 2),
        new("Roll 50 × 40 mm", 50, 40, 2),
        new("Roll 50 × 50 mm", 50, 50, 2),
        new("Roll 57 × 32 mm", 57, 32, 2),
        new("Roll 58 × 30 mm", 58, 30, 2),
        new("Roll 58 × 40 mm", 58, 40, 2),
        new("Roll 58 × 60 mm", 58, 60, 2),
        new("Roll 60 × 30 mm", 60, 30, 2),
        new("Roll 60 × 40 mm", 60, 40, 2),
        new("Roll 62 × 29 mm", 62, 29, 2),
        new("Roll 70 × 30 mm", 70, 30, 2),
        new("Roll 75 × 50 mm", 75, 50, 2),
        new("Roll 80 × 50 mm", 80, 50, 2),
        new("Roll 89 × 36 mm", 89, 36, 3),
        new("Roll 90 × 55 mm", 90, 55, 3),
        new("Roll 100 × 50 mm", 100, 50, 3),
        new("Roll 100 × 75 mm", 100, 75, 3),
        new("Roll 102 × 76 mm", 102, 76, 3),
        new("Roll 100 × 100 mm", 100, 100, 3),
        new("Roll 100 × 150 mm (4 × 6 in shipping)", 100, 150, 3),
        new("Roll 102 × 152 mm (4 × 6 in shipping)", 102, 152, 3),
        new("Inch 1 × 0.5 in (25.4 × 12.7 mm)", 25.4, 12.7, 2),
        new("Inch 1.5 × 1 in (38.1 × 25.4 mm)", 38.1, 25.4, 2),
        new("Inch 2 × 1 in (50.8 × 25.4 mm)", 50.8, 25.4, 2),
        new("Inch 2.25 × 1.25 in (57.2 × 31.8 mm)", 57.15, 31.75, 2),
        new("Inch 2 × 2 in (50.8 × 50.8 mm)", 50.8, 50.8, 2),
        new("Inch 3 × 1 in (76.2 × 25.4 mm)", 76.2, 25.4, 3),
        new("Inch 3 × 2 in (76.2 × 50.8 mm)", 76.2, 50.8, 3),
        new("Inch 4 × 1 in (101.6 × 25.4 mm)", 101.6, 25.4, 3),
        new("Inch 4 × 2 in (101.6 × 50.8 mm)", 101.6, 50.8, 3),
        new("Inch 4 × 3 in (101.6 × 76.2 mm)", 101.6, 76.2, 3),
        new("Inch 4 × 4 in (101.6 × 101.6 mm)", 101.6, 101.6, 3),
        new("Inch 4 × 6 in (101.6 × 152.4 mm)", 101.6, 152.4, 3),
        new("Round Ø 25 mm", 25, 25, 3, 1, 12.5),
        new("Round Ø 40 mm", 40, 40, 3, 1, 20),
        new("Round Ø 50 mm", 50, 50, 3, 1, 25),
        new("Round Ø 76 mm", 76, 76, 3, 1, 38),
        new("2-across 30 × 20 mm", 30, 20, 2, 2),
        new("2-across 40 × 25 mm", 40, 25, 2, 2),
        new("3-across 25 × 15 mm", 25, 15, 2, 3),
        // Sticker sheets meant for a normal printer (A4 210 × 297 mm).
        new("A4 sheet 14-up (99.1 × 38.1 mm)", 99.1, 38.1, 0,
            Sheet: new SheetLayout { Columns = 2, Rows = 7, TopMarginMm = 15.15, LeftMarginMm = 4.65, HorizontalPitchMm = 101.6, VerticalPitchMm = 38.1 }),
        new("A4 sheet 21-up (63.5 × 38.1 mm)", 63.5, 38.1, 0,
            Sheet: new SheetLayout { Columns = 3, Rows = 7, TopMarginMm = 15.15, LeftMarginMm = 7.75, HorizontalPitchMm = 66, VerticalPitchMm = 38.1 }),
        new("A4 sheet 24-up (63.5 × 33.9 mm)", 63.5, 33.9, 0,
            Sheet: new SheetLayout { Columns = 3, Rows = 8, TopMarginMm = 13.1, LeftMarginMm = 7.75, HorizontalPitchMm = 66, VerticalPitchMm = 33.9 }),
        new("A4 sheet 40-up (45.7 × 25.4 mm)", 45.7, 25.4, 0,
            Sheet: new SheetLayout { Columns = 4, Rows = 10, TopMarginMm = 21.5, LeftMarginMm = 9.75, HorizontalPitchMm = 48.3, VerticalPitchMm = 25.4 }),
        new("A4 sheet 65-up (38.1 × 21.2 mm)", 38.1, 21.2, 0,
            Sheet: new SheetLayout { Columns = 5, Rows = 13, TopMarginMm = 10.7, LeftMarginMm = 4.65, HorizontalPitchMm = 40.6, VerticalPitchMm = 21.2 }),
        new("A4 sheet 8-up (99.1 × 67.7 mm)", 99.1, 67.7, 0,
            Sheet: new SheetLayout { Columns = 2, Rows = 4, TopMarginMm = 13, LeftMarginMm = 4.65, HorizontalPitchMm = 101.6, VerticalPitchMm = 67.7 }),
        new("A4 6-up (99.1 × 93.1 mm, L7166 size)", 99.1, 93.1, 0,
            Sheet: new SheetLayout { Columns = 2, Rows = 3, TopMarginMm = 8.85, LeftMarginMm = 4.67, HorizontalPitchMm = 101.6, VerticalPitchMm = 93.1 }),
        new("A4 4-up (99.1 × 139 mm, L7169 size)", 99.1, 139, 0,
            Sheet: new SheetLayout { Columns = 2, Rows = 2, TopMarginMm = 9.5, LeftMarginMm = 4.67, HorizontalPitchMm = 101.6, VerticalPitchMm = 139 }),
        new("A4 2-up (199.6 × 143.5 mm, L7168 size)", 199.6, 143.5, 0,
            Sheet: new SheetLayout { Columns = 1, Rows = 2, TopMarginMm = 5, LeftMarginMm = 5.2, HorizontalPitchMm = 199.6, VerticalPitchMm = 143.5 }),
        new("A4 1-up full sheet (199.6 × 289.1 mm, L7167 size)", 199.6, 289.1, 0,
            Sheet: new SheetLayout { Columns = 1, Rows = 1, TopMarginMm = 4, LeftMarginMm = 5.2, HorizontalPitchMm = 199.6, VerticalPitchMm = 289.1 }),
        new("A4 10-up (99.1 × 57 mm, L7173 size)", 99.1, 57, 0,
            Sheet: new SheetLayout { Columns = 2, Rows = 5, TopMarginMm = 6, LeftMarginMm = 4.67, HorizontalPitchMm = 101.6, VerticalPitchMm = 57 }),
        new("A4 12-up (63.5 × 72 mm, L7164 size)", 63.5, 72, 0,
            Sheet: new SheetLayout { Columns = 3, Rows = 4, TopMarginMm = 4.5, LeftMarginMm = 7.21, HorizontalPitchMm = 66.04, VerticalPitchMm = 72 }),
        new("A4 16-up (99.1 × 33.9 mm, L7162 size)", 99.1, 33.9, 0,
            Sheet: new SheetLayout { Columns = 2, Rows = 8, TopMarginMm = 12.9, LeftMarginMm = 4.67, HorizontalPitchMm = 101.6, VerticalPitchMm = 33.9 }),
        new("A4 18-up (63.5 × 46.6 mm, L7161 size)", 63.5, 46.6, 0,
            Sheet: new SheetLayout { Columns = 3, Rows = 6, TopMarginMm = 8.7, LeftMarginMm = 7.21, HorizontalPitchMm = 66.04, VerticalPitchMm = 46.6 }),
        new("A4 27-up (63.5 × 29.6 mm)", 63.5, 29.6, 0,
            Sheet: new SheetLayout { Columns = 3, Rows = 9, TopMarginMm = 15.3, LeftMarginMm = 7.21, HorizontalPitchMm = 66.04, VerticalPitchMm = 29.6 }),
        new("A4 4-up strips (200 × 60 mm)", 200, 60, 0,
            Sheet: new SheetLayout { Columns = 1, Rows = 4, TopMarginMm = 28.5, LeftMarginMm = 5, HorizontalPitchMm = 200, VerticalPitchMm = 60 }),
        new("A4 16-up spines (145 × 17 mm)", 145, 17, 0, Radius: 1,
            Sheet: new SheetLayout { Columns = 1, Rows = 16, TopMarginMm = 12.5, LeftMarginMm = 32.5, HorizontalPitchMm = 145, VerticalPitchMm = 17 }),
        new("A4 round Ø 40 mm (24-up)", 40, 40, 0, Radius: 20,
            Sheet: new SheetLayout { Columns = 4, Rows = 6, TopMarginMm = 17.5, LeftMarginMm = 15.5, HorizontalPitchMm = 46, VerticalPitchMm = 45 }),
        new("A4 round Ø 63.5 mm (12-up)", 63.5, 63.5, 0, Radius: 31.75,
            Sheet: new SheetLayout { Columns = 3, Rows = 4, TopMarginMm = 18.5, LeftMarginMm = 7.75, HorizontalPitchMm = 65.5, VerticalPitchMm = 65.5 }),
        new("US Letter 30-up (1 × 2⅝ in, 5160 size)", 66.7, 25.4, 0, Radius: 1.5,
            Sheet: new SheetLayout { PageWidthMm = 215.9, PageHeightMm = 279.4, Columns = 3, Rows = 10, TopMarginMm = 12.7, LeftMarginMm = 4.76, HorizontalPitchMm = 69.85, VerticalPitchMm = 25.4 }),
        new("US Letter 10-up (2 × 4 in, 5163 size)", 101.6, 50.8, 0, Radius: 1.5,
            Sheet: new SheetLayout { PageWidthMm = 215.9, PageHeightMm = 279.4, Columns = 2, Rows = 5, TopMarginMm = 12.7, LeftMarginMm = 3.97, HorizontalPitchMm = 103.98, VerticalPitchMm = 50.8 }),
        new("US Letter 6-up (3⅓ × 4 in, 5164 size)", 101.6, 84.67, 0, Radius: 1.5,
            Sheet: new SheetLayout { PageWidthMm = 215.9, PageHeightMm = 279.4, Columns = 2, Rows = 3, TopMarginMm = 12.7, LeftMarginMm = 3.97, HorizontalPitchMm = 103.98, VerticalPitchMm = 84.67 }),
        new("US Letter 80-up (½ × 1¾ in, 5167 size)", 44.45, 12.7, 0, Radius: 1,
            Sheet: new SheetLayout { PageWidthMm = 215.9, PageHeightMm = 279.4, Columns = 4, Rows = 20, TopMarginMm = 12.7, LeftMarginMm = 7.62, HorizontalPitchMm = 52.07, VerticalPitchMm = 12.7 }),
        // Desktop roll printers.
        new("Desktop roll 89 × 28 mm (address)", 89, 28, 2),
        new("Desktop roll 54 × 25 mm (return address)", 54, 25, 2),
        new("Desktop roll 57 × 32 mm (multi-purpose)", 57, 32, 2),
        new("Desktop roll 25 × 13 mm (small)", 25, 13, 2),
        new("Desktop roll 50 × 12 mm (file tab)", 50, 12, 2),
        new("Desktop roll 101 × 54 mm (shipping)", 101, 54, 3),
        new("Desktop roll 62 × 100 mm (shipping)", 62, 100, 3),
        new("Roll 104 × 159 mm (4 × 6 in XL)", 104, 159, 3),
        new("Roll 59 × 190 mm (lever arch spine)", 59, 190, 3),
        new("Roll 51 × 76 mm (2 × 3 in portrait)", 51, 76, 2),
        new("Roll 72 × 10 mm (jewellery tag)", 72, 10, 2),
        new("Roll 70 × 35 mm (dispensing)", 70, 35, 2),
    };

    /// <summary>
    /// The combo works as a one-shot picker. Setting SelectedIndex to −1 at the end fires this
    /// handler again, which returns at the i &lt; 0 check.
    /// </summary>
    private void SizePreset_Changed(object sender, SelectionChangedEventArgs e)
    {
        int i = SizePresets.SelectedIndex;
        if (i < 0) return;
        var p = Presets[i];
        _doc.Stock.WidthMm = p.W; _doc.Stock.HeightMm = p.H; _doc.Stock.GapMm = p.Gap;
        _doc.Stock.Columns = p.Cols; _doc.Stock.CornerRadiusMm = p.Radius;
        // Sheet values are copied into a new layout, so edits to the design never change the
        // shared preset. Choosing a sheet preset sets the target to page printing at 300 dpi,
        // using the sheet's own page size.
        if (p.Sheet is { } s)
        {
            // A sticker sheet: printed on a page printer, positions and page set for you.
            _doc.Sheet = new SheetLayout
            {
                Columns = s.Columns, Rows = s.Rows,
                TopMarginMm = s.TopMarginMm, LeftMarginMm = s.LeftMarginMm,
                HorizontalPitchMm = s.HorizontalPitchMm, VerticalPitchMm = s.VerticalPitchMm
            };
            _doc.Dpi = 300;
            _doc.Target = PrintTarget.A4Sheet;
            // The page size comes with the sheet (A4 or US Letter).
            _doc.Sheet.PageWidthMm = s.PageWidthMm;
            _doc.Sheet.PageHeightMm = s.PageHeightMm;
        }
        else if (_doc.Target == PrintTarget.A4Sheet)
        {
            // A roll preset picked while the design targets sheets switches it back to thermal at
            // 203 dpi.
            _doc.Target = PrintTarget.ThermalRoll;
            _doc.Dpi = 203;
        }
        SizePresets.SelectedIndex = -1;
        // The panel is rebuilt because the sheet object may have been replaced. The fresh Guid
        // makes every preset commit key different.
        BuildDocProps();
        Canvas.InvalidateMeasure();
        Canvas.InvalidateVisual(); ZoomFit();
        Commit("preset" + Guid.NewGuid());
        UpdateStatus();
    }

    // ---------- sample data ----------
    private Dictionary<string, string>? CurrentRow =>
        _rows.Count == 0 ? null : _rows[Math.Clamp(_rowIndex, 0, _rows.Count - 1)];

    private void ReloadRows()
    {
        // Parses the sample CSV again, keeps the row index within the new count, and passes the
        // chosen row to the canvas preview.
        _rows = TableReader.ParseCsv(_doc.SampleData ?? "").Rows;
        _rowIndex = Math.Clamp(_rowIndex, 0, Math.Max(0, _rows.Count - 1));
        Canvas.PreviewRow = CurrentRow;
        RowText.Text = _rows.Count == 0 ? "no data" : $"row {_rowIndex + 1} of {_rows.Count}";
        Canvas.InvalidateVisual();
    }

    private void DataBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Writes from code under `_syncing` are skipped. Buttons that set DataBox.Text without it,
        // such as Load, Use products and Clear, go through here and are committed as edits.
        if (_syncing) return;
        _doc.SampleData = DataBox.Text;
        ReloadRows();
        Commit("data");
        UpdateStatus();
    }

    private void PrevRow_Click(object sender, RoutedEventArgs e)
    {
        if (_rows.Count == 0) return;
        // Moves back one row and wraps round. For example, from the first of 5 rows it goes to
        // index 4.
        _rowIndex = (_rowIndex - 1 + _rows.Count) % _rows.Count;
        ReloadRows();
        UpdateStatus();
    }

    private void NextRow_Click(object sender, RoutedEventArgs e)
    {
        if (_rows.Count == 0) return;
        _rowIndex = (_rowIndex + 1) % _rows.Count;
        ReloadRows();
        UpdateStatus();
    }

    private void LoadData_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "CSV or Excel|*.csv;*.txt;*.xlsx|All files|*.*"
        };
        // The file dialog object is created before the Pro check, but it is shown only after the
        // check passes.
        if (!Edition.RequirePro(Window.GetWindow(this), "Loading data from Excel or CSV"))
            return;
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        try
        {
            var t = TableReader.Read(dlg.FileName);
            // Converts a spreadsheet or CSV file to CSV text in the data box, which becomes the
            // design's sample data through DataBox_TextChanged.
            DataBox.Text = TableReader.ToCsv(t.Columns, t.Rows);
            MainWindow.Toast($"Loaded {t.Rows.Count} rows");
        }
        catch (Exception ex)
        {
            MessageBox.Show(Window.GetWindow(this), "This file cannot be read: " + ex.Message,
                "Load data", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void UseProducts_Click(object sender, RoutedEventArgs e)
    {
        if (!Edition.RequirePro(Window.GetWindow(this), "Products"))
            return;
        // Uses at most the first 50 products. The standard product fields come first as columns,
        // followed by any extra keys from the product rows, and case-only duplicates are dropped.
        var all = AppServices.Db.ListProducts().Take(50).ToList();
        if (all.Count == 0)
        {
            MainWindow.Toast("No products yet — add them on the Products page");
            return;
        }
        var rows = all.Select(p => p.ToRow()).ToList();
        var cols = Product.StandardFields.Concat(rows.SelectMany(r => r.Keys)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        DataBox.Text = TableReader.ToCsv(cols, rows);
    }

    private void ClearData_Click(object sender, RoutedEventArgs e) => DataBox.Text = "";

    // ---------- status ----------
    private void UpdateStatus()
    {
        var st = _doc.Stock;
        // The size readout uses the current units. For page printing it shows the per-sheet count
        // of the stored layout if the label fits it, or else of an automatic fit on a 210 × 297 mm
        // page.
        SizeText.Text = Units.Size(st.WidthMm, st.HeightMm) +
            (st.Columns > 1 ? $" · {st.Columns} across" : "") +
            (_doc.Target == PrintTarget.A4Sheet ? $" · A4: {(_doc.Sheet.Fits(st) ? _doc.Sheet : SheetLayout.AutoFit(st, 210, 297, 8, 3)).PerPage} per sheet" : " · thermal roll") +
            $" · {_doc.Dpi} dpi · {_doc.Elements.Count} elements";

        var warnings = new List<string>();
        // Each visible barcode is encoded after its placeholders are filled from the row on
        // screen. Any failure becomes a warning that names the element.
        var ctx = FieldContext.For(CurrentRow);
        foreach (var b in _doc.Elements.OfType<BarcodeElement>().Where(x => x.Visible))
        {
            var r = Rendering.LabelRenderer.GetBarcode(b.Symbology, FieldEngine.Fill(b.Data ?? "", ctx));
            if (!r.Ok) warnings.Add((string.IsNullOrEmpty(b.Name) ? "Barcode" : b.Name) + ": " + r.Error);
        }
        // Visible elements that reach past any edge of the label by more than 0.01 mm are warned
        // about. The small tolerance lets rounded positions sit exactly on an edge.
        foreach (var x in _doc.Elements.Where(x => x.Visible &&
            (x.X + x.W > st.WidthMm + 0.01 || x.Y + x.H > st.HeightMm + 0.01 ||
             x.X < -0.01 || x.Y < -0.01)))
            warnings.Add((string.IsNullOrEmpty(x.Name) ? x.Kind : x.Name) + " goes off the edge of the label");
        // Repeated warnings are shown once.
        WarningText.Text = warnings.Count == 0 ? "" : "⚠ " + string.Join(" · ", warnings.Distinct());
    }

    // ---------- keyboard ----------
    private void OnKey(object sender, KeyEventArgs e)
    {
        var mods = Keyboard.Modifiers;
        bool ctrl = mods.HasFlag(ModifierKeys.Control), shift = mods.HasFlag(ModifierKeys.Shift);
        // Focus in a text box, combo box, password box or combo item counts as typing, and most
        // shortcuts and nudges are then left to that control.
        bool inEdit = e.OriginalSource is TextBox or ComboBox or System.Windows.Controls.PasswordBox
                      || e.OriginalSource is System.Windows.Controls.ComboBoxItem;
        var key = e.Key == Key.System ? e.SystemKey : e.Key;   // Alt+letter reports the key here
        if (ctrl)
        {
            // Save, open, new and print shortcuts act even while typing and are always marked
            // handled.
            switch (key)
            {
                case Key.S: if (shift) SaveAs(); else Save(); e.Handled = true; return;
                case Key.O: DoOpen(); e.Handled = true; return;
                case Key.N: DoNew(); e.Handled = true; return;
                case Key.P: if (shift) DoPrintBatch(); else DoPrint(); e.Handled = true; return;
            }

            // Never steal typing from a text box.
            if (inEdit) return;
            // The remaining Ctrl shortcuts run only outside text entry. Keys not listed fall
            // through unhandled.
            switch (key)
            {
                case Key.Z: ApplyUndoState(shift ? _undo.Redo() : _undo.Undo()); break;
                case Key.Y: ApplyUndoState(_undo.Redo()); break;
                case Key.C: CopySel(); break;
                case Key.X: CopySel(); DeleteSel(); break;
                case Key.V: PasteClip(2); break;
                case Key.D: CopySel(); PasteClip(2); break;
                case Key.A: Canvas.SelectOnly(_doc.Elements); break;
                case Key.G: if (shift) Ungroup(); else Group(); break;
                case Key.L: ToggleLock(); break;
                case Key.R: RotateSel(shift); break;
                case Key.D0: case Key.NumPad0: ZoomFit(); break;
                case Key.Add: case Key.OemPlus: _autoFit = false; SetZoom(Canvas.Zoom * 1.25); break;
                case Key.Subtract: case Key.OemMinus: _autoFit = false; SetZoom(Canvas.Zoom / 1.25); break;
                case Key.OemOpenBrackets: MoveLayer(-1, shift); break;  // [ back, { bottom
                case Key.OemCloseBrackets: MoveLayer(1, shift); break;  // ] up, } top
                default: return;
            }
            e.Handled = true;
            return;
        }
        // Arrow keys work even with focus in the property panel (but not while typing).
        if (inEdit) return;
        // Arrow nudges move 5 mm with Shift, 0.1 mm with Alt and 0.5 mm otherwise. Backspace also
        // deletes the selection here.
        double step = shift ? 5 : (mods.HasFlag(ModifierKeys.Alt) ? 0.1 : 0.5);
        switch (key)
        {
            case Key.Back: case Key.Delete: DeleteSel(); e.Handled = true; break;
            case Key.Escape: Canvas.SelectOnly(Array.Empty<LabelElement>()); e.Handled = true; break;
            case Key.Left: Nudge(-step, 0); e.Handled = true; break;
            case Key.Right: Nudge(step, 0); e.Handled = true; break;
            case Key.Up: Nudge(0, -step); e.Handled = true; break;
            case Key.Down: Nudge(0, step); e.Handled = true; break;
        }
    }

    /// <summary>
    /// Moves only unlocked selected elements, rounded to 0.01 mm, and refreshes the property values
    /// without rebuilding the panel. Every nudge commits under the same key.
    /// </summary>
    private void Nudge(double dx, double dy)
    {
        var el = Movable;
        if (el.Count == 0) return;
        foreach (var e in el) { e.X = Math.Round(e.X + dx, 2); e.Y = Math.Round(e.Y + dy, 2); }
        Canvas.InvalidateVisual();
        Props.RefreshValues();
        Commit("nudge");
        UpdateStatus();
    }
}
