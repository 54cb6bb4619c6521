/*
 * Draws a label document at a pixels-per-millimetre zoom on a padded stage with rulers, and turns
 * mouse input into selection, move, resize and rotate requests on its elements. Element geometry
 * is kept in millimetres: ScreenRect and Origin map it to canvas pixels, and pointer positions are
 * divided by Zoom to map back. A press picks a drag mode and snapshots the selection's starting
 * rectangles and font sizes. Each later mouse move recomputes positions from that snapshot, not
 * from the previous step. Releasing after a real move or resize raises Edited. OnRender repaints
 * everything in layers: stage, page, grid, elements through LabelRenderer, selection chrome,
 * guides, band, and finally the rulers on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SelnoVex.App.Rendering;
using SelnoVex.Core.Model;
using SelnoVex.Core.Fields;

namespace SelnoVex.App.Designer;

/// <summary>The editing canvas: press the label, drag to move, drag handles to resize,
/// rubber-band to select. Renders through the SAME <see cref="LabelRenderer"/> the print
/// path uses, so the WYSIWYG guarantee extends to the designer.</summary>
public sealed class LabelCanvas : FrameworkElement
{
    /// <summary>
    /// Thickness in pixels of the top and left ruler bands.
    /// </summary>
    public const double RulerSize = 22;
    /// <summary>
    /// Blank stage margin in pixels between the rulers and the page, repeated beyond the page's far
    /// edges.
    /// </summary>
    public const double Pad = 36;
    // Resolved at call time, not cached: resources merged later can't be silently missed,
    // and a theme swap takes effect on the next repaint.
    private static Brush StageBrush =>
        Application.Current?.TryFindResource("Stage") as Brush ?? Brushes.Gainsboro;
    private static Brush AccentBrush =>
        Application.Current?.TryFindResource("Accent") as Brush ?? Brushes.DarkOrange;
    /// <summary>
    /// A frozen brush or pen can no longer change, so WPF can share it across renders without
    /// tracking changes; the static ones below are frozen once.
    /// </summary>
    private static Brush Frozen(Brush b) { b.Freeze(); return b; }
    private static Pen FrozenPen(Brush b, double t, DashStyle? d = null)
    { var p = new Pen(b, t) { DashStyle = d ?? DashStyles.Solid }; p.Freeze(); return p; }
    private static readonly Brush GuideBrush = Frozen(new SolidColorBrush(Color.FromRgb(208, 44, 140)));
    private static readonly Brush RulerBrush = Frozen(new SolidColorBrush(Color.FromRgb(244, 246, 245)));
    /// <summary>
    /// GridPen draws ordinary grid lines; GridPen5, with twice the alpha, draws every fifth
    /// millimetre.
    /// </summary>
    private static readonly Pen GridPen = FrozenPen(new SolidColorBrush(Color.FromArgb(20, 40, 40, 40)), 1);
    private static readonly Pen GridPen5 = FrozenPen(new SolidColorBrush(Color.FromArgb(40, 40, 40, 40)), 1);
    private static readonly Pen TickPen = FrozenPen(new SolidColorBrush(Color.FromRgb(138, 149, 147)), 1);
    /// <summary>
    /// Dashed outline drawn in place of an element that LabelRenderer says won't print, so it stays
    /// visible and can still be clicked.
    /// </summary>
    private static readonly Pen GhostPen = FrozenPen(new SolidColorBrush(Color.FromArgb(150, 120, 130, 128)), 1, DashStyles.Dash);

    public LabelDocument Document
    {
        get => _doc; set
        {
            // A null document becomes an empty one, so _doc is never null. The selection is
            // dropped because its ids belong to the old document; SelectionChanged is not raised
            // here.
            _doc = value ?? new LabelDocument();
            Selected.Clear();
            // A new stock size changes MeasureOverride — without re-measuring, WPF keeps the
            // canvas at its old size (it stretches to fill the page), so growing the stock
            // clips the label and the ruler underneath everything.
            InvalidateMeasure();
            InvalidateVisual();
        }
    }
    /// <summary>
    /// Holds element ids. AddWithGroup and additive clicks put a grouped element's whole group in
    /// or out together.
    /// </summary>
    public HashSet<string> Selected { get; } = new();
    /// <summary>
    /// Zoom is pixels per millimetre, clamped to 1.5–60. It feeds MeasureOverride, so a change must
    /// re-measure as well as repaint.
    /// </summary>
    public double Zoom { get => _zoom; set { _zoom = Math.Clamp(value, 1.5, 60); InvalidateMeasure(); InvalidateVisual(); } }
    /// <summary>
    /// A null or empty row makes HasRow false in the renderer options.
    /// </summary>
    public IReadOnlyDictionary<string, string>? PreviewRow { get; set; }
    public long PreviewCounter { get; set; } = 1;
    /// <summary>
    /// When true, pre-printed artwork is skipped and ColourImages is turned off in the renderer
    /// options.
    /// </summary>
    public bool ShowPrintedLook { get; set; }
    public bool ShowGrid { get; set; } = true;
    public bool SnapToGrid { get; set; } = true;
    public bool SnapToObjects { get; set; } = true;
    /// <summary>
    /// Snap step in millimetres for moves and resizes; the drawn grid is independent, at 1 or 5 mm.
    /// </summary>
    public double GridStepMm { get; set; } = 0.5;
    /// <summary>
    /// Cleared at the start of each OnRender, then handed to the renderer as its Warnings list.
    /// </summary>
    public List<string> Warnings { get; } = new();

    public event EventHandler? SelectionChanged;
    /// <summary>
    /// Raised once on release with "move" or "resize", and only if the pointer passed the 2-pixel
    /// drag threshold.
    /// </summary>
    public event Action<string>? Edited; // kind: move/resize — for undo coalescing
    public event EventHandler? LiveEdit; // mid-drag feedback (position readout)
    public event Action<LabelElement>? EditTextRequested;
    public event Action<int>? ZoomRequested;
    /// <summary>
    /// Carries the release point in canvas pixels.
    /// </summary>
    public event Action<Point>? ContextRequested;
    /// <summary>
    /// The argument is whether Shift was held when the knob was pressed.
    /// </summary>
    public event Action<bool>? RotateRequested; // true = the other way

    private enum DragMode { None, Move, Resize, Band }
    private DragMode _mode;
    /// <summary>
    /// Pointer positions in canvas pixels at press and now; _start anchors move deltas and one
    /// corner of the rubber band.
    /// </summary>
    private Point _start, _cur;
    /// <summary>
    /// Index of the grabbed resize handle, in the order Handles yields them.
    /// </summary>
    private int _handle;
    /// <summary>
    /// Set once the pointer strays more than 2 pixels from the press on either axis. Until then a
    /// drag changes nothing and release raises no Edited, so a plain click can't nudge an element.
    /// </summary>
    private bool _moved;
    /// <summary>
    /// Starting rectangles in millimetres, keyed by id. Drags compute from these, so snapping and
    /// rounding don't pile up across mouse moves.
    /// </summary>
    private Dictionary<string, Rect> _startRects = new();
    /// <summary>
    /// Snap guide positions in millimetres; DoMove refills them each step and release clears them.
    /// </summary>
    private readonly List<double> _guidesX = new(), _guidesY = new();
    /// <summary>
    /// Starting font sizes per id: Font holds a text element's FontSizePt, Text holds a barcode's
    /// TextSizePt, and the other slot is zero.
    /// </summary>
    private Dictionary<string, (double Font, double Text)> _startFonts = new();
    private double _zoom = 8;
    private LabelDocument _doc = new();

    public LabelCanvas()
    {
        Focusable = true;
        FocusVisualStyle = null; // WPF's default is an unstoppable dashed rectangle here
        // Nearest-neighbour scaling keeps bitmap pixels as hard-edged blocks when zoomed in,
        // rather than blurring them.
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Ideal);
        ClipToBounds = true;
    }

    /// <summary>
    /// Top-left corner of the page in canvas pixels: 58 is RulerSize 22 plus Pad 36.
    /// </summary>
    private Point Origin => new(58, 58);

    /// <summary>
    /// The 94 is Origin's 58 plus the far-side Pad of 36. Example: a 100 × 50 mm stock at zoom 8
    /// asks for 894 × 494 pixels.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) =>
        new(94 + _doc.Stock.WidthMm * Zoom, 94 + _doc.Stock.HeightMm * Zoom);

    /// <summary>
    /// Yields elements in document order, not in the order they were selected.
    /// </summary>
    public IEnumerable<LabelElement> SelectedElements => _doc.Elements.Where(e => Selected.Contains(e.Id));

    /// <summary>
    /// Raises SelectionChanged once, even when the new selection equals the old one.
    /// </summary>
    public void SelectOnly(IEnumerable<LabelElement> items)
    {
        Selected.Clear();
        foreach (var e in items)
            AddWithGroup(e);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        InvalidateVisual();
    }

    private void AddWithGroup(LabelElement e)
    {
        // A grouped element adds every element sharing its GroupId, itself included.
        if (!string.IsNullOrEmpty(e.GroupId))
        {
            foreach (var m in _doc.Elements.Where(x => x.GroupId == e.GroupId))
                Selected.Add(m.Id);
        }
        else Selected.Add(e.Id);
    }

    /// <summary>
    /// Width and height are floored at 1 pixel, so a zero-size element still gets an outline and a
    /// hit area.
    /// </summary>
    private Rect ScreenRect(LabelElement e) =>
        new(Origin.X + e.X * Zoom, Origin.Y + e.Y * Zoom, Math.Max(1, e.W * Zoom), Math.Max(1, e.H * Zoom));

    protected override void OnRender(DrawingContext dc)
    {
        // W and H are the page size in pixels.
        double W = _doc.Stock.WidthMm * Zoom, H = _doc.Stock.HeightMm * Zoom;
        // Paint the whole bands, so no canvas-colour sliver shows where the page ends.
        dc.DrawRectangle(StageBrush, null,
            new Rect(0, 0, Math.Max(ActualWidth, W + 2 * Pad + RulerSize), Math.Max(ActualHeight, H + 2 * Pad + RulerSize)));
        var o = Origin;
        // The stock's corner radius is scaled to pixels; the shadow, page, clip and border all use
        // it.
        double r = _doc.Stock.CornerRadiusMm * Zoom;
        var page = new Rect(o.X, o.Y, W, H);
        dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromArgb(40, 0, 0, 0)), null,
            new Rect(page.X + 1, page.Y + 3, W, H), r, r); // shadow
        dc.DrawRoundedRectangle(Brushes.White, null, page, r, r);
        // Clip the element layer to the stock outline, so a stray element can't bleed onto
        // the canvas and mislead the designer. Rulers and selection UI aren't clipped.
        dc.PushClip(new RectangleGeometry(page, r, r));

        if (ShowGrid)
        {
            // Below 6 px/mm the grid coarsens to 5 mm. The loops start at one step and stop short
            // of the stock edge, so no line lands on the border. The +.5 centres each 1-pixel line
            // on a pixel so it stays sharp. Example: a 30 mm wide stock at zoom 4 gets lines at 5,
            // 10, 15, 20 and 25 mm, all drawn with GridPen5.
            int grid = Zoom >= 6 ? 1 : 5;
            for (int x = grid; x < _doc.Stock.WidthMm; x += grid)
                dc.DrawLine(x % 5 == 0 ? GridPen5 : GridPen, new Point(o.X + x * Zoom + .5, o.Y),
                    new Point(o.X + x * Zoom + .5, o.Y + H));
            for (int y = grid; y < _doc.Stock.HeightMm; y += grid)
                dc.DrawLine(y % 5 == 0 ? GridPen5 : GridPen, new Point(o.X, o.Y + y * Zoom + .5),
                    new Point(o.X + W, o.Y + y * Zoom + .5));
        }

        Warnings.Clear();
        // PxPerMm = Zoom makes the renderer draw at the canvas's scale, the same path printing
        // uses with its own options.
        var opt = new LabelRenderer.Options
        {
            PxPerMm = Zoom, Dpi = _doc.Dpi, PixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip,
            Context = new FieldContext { Row = PreviewRow ?? new Dictionary<string, string>(), Counter = PreviewCounter, MissingAsEmpty = false },
            HasRow = PreviewRow != null && PreviewRow.Count > 0, Warnings = Warnings, ColourImages = !ShowPrintedLook,
        };

        // From here until the first Pop, drawing is page-relative, which is why the ghost
        // rectangle omits Origin.
        dc.PushTransform(new TranslateTransform(o.X, o.Y));
        if (!ShowPrintedLook)
            LabelRenderer.DrawPreprinted(dc, _doc, Zoom);
        foreach (var e in _doc.Elements)
        {
            if (LabelRenderer.ShouldPrint(e, opt))
                LabelRenderer.DrawElement(dc, e, opt);
            else dc.DrawRectangle(null, GhostPen, new Rect(e.X * Zoom, e.Y * Zoom, e.W * Zoom, e.H * Zoom));
        }
        // Pops unwind in reverse order of the pushes: the translation first, then the stock clip.
        dc.Pop();
        dc.Pop(); // the stock clip

        // The border is drawn after the clip is popped, so its full stroke shows around the
        // rounded outline.
        dc.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromRgb(184, 192, 190)), 1), page, r, r);

        // Selection handles.
        var accent = new Pen(AccentBrush, 1.2) { DashStyle = DashStyles.Dash };
        var sel = SelectedElements.ToList();
        foreach (var e in sel)
        {
            var rect = ScreenRect(e);
            // The dashed outline sits half a pixel outside the element's own rectangle.
            dc.DrawRectangle(null, accent, new Rect(rect.X - .5, rect.Y - .5, rect.Width + 1, rect.Height + 1));
            if (e.Locked) DrawLock(dc, new Point(rect.Right - 6, rect.Top - 8));
        }
        // Single selections get handles only when unlocked; multi-selections get the union bound,
        // with handles only if no member is locked. This is the same condition HitHandle uses, so
        // every drawn handle can be grabbed.
        if (sel.Count == 1 && !sel[0].Locked)
            foreach (var (_, p) in Handles(ScreenRect(sel[0])))
                dc.DrawRectangle(Brushes.White, new Pen(AccentBrush, 1.5), new Rect(p.X - 4, p.Y - 4, 8, 8));
        else if (sel.Count > 1)
        {
            var bound = Bounds(sel.Select(ScreenRect));
            dc.DrawRectangle(null, new Pen(AccentBrush, 1), bound);
            if (!sel.Any(x => x.Locked))  // a dragged locked corner would move them all anyway
                foreach (var (_, p) in Handles(bound))
                    dc.DrawRectangle(Brushes.White, new Pen(AccentBrush, 1.5), new Rect(p.X - 4, p.Y - 4, 8, 8));
        }

        // Rotate handle — a knob above the top edge with its own stem, far enough from the
        // corner resize handles that grabbing it can't resize the element instead.
        if (RotateHandle() is Point rot)
        {
            // The stem runs from just below the knob down to 3 pixels above the selection's top.
            var b = Bounds(sel.Select(ScreenRect));
            dc.DrawLine(new Pen(AccentBrush, 1), new Point(rot.X, rot.Y + 10), new Point(rot.X, b.Top - 3));
            dc.DrawEllipse(AccentBrush, new Pen(Brushes.White, 1.5), rot, 10, 10);
            // The direction flips with Shift, so the knob shows a symbol rather than a direction name.
            var ft = new FormattedText("\uE7AD", System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe MDL2 Assets"), 11, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // The glyph is centred on the knob using its measured size.
            dc.DrawText(ft, new Point(rot.X - ft.Width / 2, rot.Y - ft.Height / 2));
        }

        // Alignment guides while dragging.
        var gp = new Pen(GuideBrush, 1);
        // Guides are stored in millimetres and span the whole control, rulers included.
        foreach (var gx in _guidesX) dc.DrawLine(gp, new Point(o.X + gx * Zoom + .5, 0), new Point(o.X + gx * Zoom + .5, ActualHeight));
        foreach (var gy in _guidesY) dc.DrawLine(gp, new Point(0, o.Y + gy * Zoom + .5), new Point(ActualWidth, o.Y + gy * Zoom + .5));

        // The band stretches from the press point to the current pointer, and is shown only during
        // a band drag.
        if (_mode == DragMode.Band)
            dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(30, 128, 128, 128)), new Pen(AccentBrush, 1), BandRect());

        // Rulers are drawn last, so they sit over everything painted before them.
        DrawRulers(dc, W, H);
    }

    /// <summary>
    /// Draws a lock glyph on a white square so it reads over any content; callers place it just
    /// above an element's top-right corner.
    /// </summary>
    private static void DrawLock(DrawingContext dc, Point p)
    {
        var ft = new FormattedText("\uE72E", System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, new Typeface("Segoe MDL2 Assets"), 11, AccentBrush, 1.25);
        dc.DrawRectangle(Brushes.White, null, new Rect(p.X - 1, p.Y - 1, 13, 13));
        dc.DrawText(ft, p);
    }

    private void DrawRulers(DrawingContext dc, double W, double H)
    {
        var o = Origin;
        // Each ruler band reaches the larger of the control's size and the page plus its far
        // margin.
        dc.DrawRectangle(RulerBrush, null, new Rect(0, 0, Math.Max(ActualWidth, o.X + W + Pad), RulerSize));
        dc.DrawRectangle(RulerBrush, null, new Rect(0, 0, RulerSize, Math.Max(ActualHeight, o.Y + H + Pad)));
        dc.DrawLine(TickPen, new Point(0, RulerSize - .5), new Point(Math.Max(ActualWidth, o.X + W + Pad), RulerSize - .5));
        dc.DrawLine(TickPen, new Point(RulerSize - .5, 0), new Point(RulerSize - .5, Math.Max(ActualHeight, o.Y + H + Pad)));

        var tf = new Typeface("Segoe UI");
        double dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        var unit = Units.Current;
        double mpm = Units.MmPer(unit);
        // Ticks too dense to read at low zoom are thinned to half and whole divisions.
        int sub = unit == LengthUnit.Inch ? 8 : unit == LengthUnit.Centimetre ? 10 : 1;
        double tickMm = mpm / sub;
        // Millimetre labels thin out as zoom drops: every 5 ticks at zoom 8 and up, every 10 from
        // zoom 3, otherwise every 20. Other units label every whole unit once a unit spans at
        // least 30 pixels, otherwise every second one.
        int labelEvery = unit == LengthUnit.Millimetre
            ? (_zoom >= 8 ? 5 : _zoom >= 3 ? 10 : 20)
            : mpm * _zoom >= 30 ? 1 : 2;
        // Tick spacing in pixels is tickMm times zoom; below 3 pixels the minor ticks are skipped.
        bool sparse = tickMm * _zoom < 3;

        void Ticks(double lengthMm, bool horizontal)
        {
            // The 1e-6 keeps the last tick when a length that is an exact multiple of the tick
            // divides to just under a whole number.
            int max = (int)Math.Floor(lengthMm / tickMm + 1e-6);
            for (int i = 0; i <= max; i++)
            {
                bool major, mid;
                double len;
                // Millimetres: ticks are 10 pixels long every tenth tick, 7 every fifth and 4
                // otherwise; sparse rulers keep only every fifth tick.
                if (unit == LengthUnit.Millimetre) { mid = true; len = i % 10 == 0 ? 10 : i % 5 == 0 ? 7 : 4; if (sparse && i % 5 != 0) continue; major = true; }
                else { major = i % sub == 0; mid = i % (sub / 2) == 0; len = major ? 10 : mid ? 7 : 4; if (sparse && !mid) continue; }
                double p = i * tickMm * _zoom + .5;
                if (horizontal) dc.DrawLine(TickPen, new Point(o.X + p, RulerSize - len), new Point(o.X + p, RulerSize));
                else dc.DrawLine(TickPen, new Point(RulerSize - len, o.Y + p), new Point(RulerSize, o.Y + p));
                // For non-millimetre units, whole is the unit count, which is only labelled on
                // major ticks.
                int whole = unit == LengthUnit.Millimetre ? i : i / sub;
                if ((unit == LengthUnit.Millimetre ? i % labelEvery == 0 : major && whole % labelEvery == 0))
                {
                    var ft = new FormattedText(whole.ToString(), System.Globalization.CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight, tf, 9, Brushes.DimGray, dip);
                    dc.DrawText(ft, horizontal ? new Point(o.X + p + 2, 1) : new Point(2, o.Y + p + 1));
                }
            }
        }
        Ticks(_doc.Stock.WidthMm, true);
        Ticks(_doc.Stock.HeightMm, false);

        // The corner square is repainted over the spot where both rulers and their ticks overlap,
        // and holds the unit suffix.
        dc.DrawRectangle(RulerBrush, null, new Rect(0, 0, RulerSize, RulerSize));
        var unitFt = new FormattedText(Units.Suffix(), System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, tf, 8, Brushes.DimGray, dip);
        dc.DrawText(unitFt, new Point(3, 5));
    }

    /// <summary>
    /// Returns the union of all rectangles, or Rect.Empty when there are none.
    /// </summary>
    private static Rect Bounds(IEnumerable<Rect> rects)
    {
        Rect? acc = null;
        foreach (var r in rects) acc = acc is { } a ? Rect.Union(a, r) : r;
        return acc ?? Rect.Empty;
    }

    /// <summary>
    /// Handles run clockwise from the top-left: even indexes are corners, odd ones are edge
    /// midpoints. DoResize, DoResizeMany and UpdateCursor all depend on this numbering.
    /// </summary>
    private static IEnumerable<(int, Point)> Handles(Rect r)
    {
        yield return (0, r.TopLeft);
        yield return (1, new Point(r.X + r.Width / 2, r.Top));
        yield return (2, r.TopRight);
        yield return (3, new Point(r.Right, r.Y + r.Height / 2));
        yield return (4, r.BottomRight);
        yield return (5, new Point(r.X + r.Width / 2, r.Bottom));
        yield return (6, r.BottomLeft);
        yield return (7, new Point(r.Left, r.Y + r.Height / 2));
    }

    private LabelElement? HitElement(Point p)
    {
        // Searches from last to first, so the topmost (last drawn) element wins where elements
        // overlap.
        for (int i = _doc.Elements.Count - 1; i >= 0; i--)
        {
            var e = _doc.Elements[i];
            var r = ScreenRect(e);
            // A 3-pixel margin gives thin lines and tiny elements a grabbable area.
            r.Inflate(3, 3);
            if (r.Contains(p)) return e;
        }
        return null;
    }

    /// <summary>Where the rotate handle sits — just above the selection, centred on it.</summary>
    private Point? RotateHandle()
    {
        // Only unlocked elements count. The knob is hidden during move and resize drags but stays
        // during a band drag.
        var sel = SelectedElements.Where(x => !x.Locked).ToList();
        if (sel.Count == 0 || (_mode != DragMode.None && _mode != DragMode.Band)) return null;
        var b = Bounds(sel.Select(ScreenRect));
        // The knob sits 24 pixels above the selection's top, but never above y = 12, so it stays
        // inside the control.
        return new Point(b.X + b.Width / 2, Math.Max(12, b.Top - 24));
    }

    /// <summary>
    /// Hits within 12 pixels of the knob's centre, slightly more than its drawn 10-pixel radius.
    /// </summary>
    private bool HitRotate(Point p) => RotateHandle() is { } h && (p - h).Length <= 12;

    private int HitHandle(Point p)
    {
        var sel = SelectedElements.ToList();
        // Returns -1 when nothing is selected or any selected element is locked, matching the
        // handles OnRender draws.
        if (sel.Count == 0 || sel.Any(x => x.Locked)) return -1;
        var r = sel.Count == 1 ? ScreenRect(sel[0]) : Bounds(sel.Select(ScreenRect));
        foreach (var (i, h) in Handles(r))
            if (Math.Abs(p.X - h.X) <= 6 && Math.Abs(p.Y - h.Y) <= 6) return i;
        return -1;
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        Focus(); // keyboard shortcuts need focus here
        _start = _cur = e.GetPosition(this);
        _moved = false;
        // Checks run in priority order: rotate knob, resize handle, element, then empty stage. The
        // knob is handled and returns before any selection change.
        if (HitRotate(_start))
        {
            RotateRequested?.Invoke(Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
            e.Handled = true;
            return;
        }
        int h = HitHandle(_start);
        if (h >= 0)
        {
            // Capturing the mouse keeps move and up events arriving even when the pointer leaves
            // the control mid-drag.
            _mode = DragMode.Resize; _handle = h; Snapshot(); CaptureMouse();
            return;
        }
        var hit = HitElement(_start);
        bool additive = Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        if (hit != null)
        {
            // A double-click on text selects it and asks for editing, without starting a drag.
            if (e.ClickCount == 2 && hit is TextElement)
            { SelectOnly([hit]); EditTextRequested?.Invoke(hit); return; }
            // Ctrl or Shift toggles the clicked element, with its whole group, and starts no drag.
            if (additive)
            {
                if (Selected.Contains(hit.Id))
                {
                    if (!string.IsNullOrEmpty(hit.GroupId))
                        foreach (var m in _doc.Elements.Where(x => x.GroupId == hit.GroupId)) Selected.Remove(m.Id);
                    else Selected.Remove(hit.Id);
                }
                else AddWithGroup(hit);
                SelectionChanged?.Invoke(this, EventArgs.Empty);
                InvalidateVisual();
                return;
            }
            // Clicking an element that is already selected keeps the multi-selection, so the drag
            // moves all of it.
            if (!Selected.Contains(hit.Id)) SelectOnly([hit]);
            _mode = DragMode.Move; Snapshot(); CaptureMouse();
            return;
        }
        else
        {
            // A plain press on empty stage clears the selection before the band starts.
            if (!additive && Selected.Count > 0) { Selected.Clear(); SelectionChanged?.Invoke(this, EventArgs.Empty); }
            _mode = DragMode.Band; CaptureMouse();
        }
        InvalidateVisual();
    }

    private void Snapshot()
    {
        // Positions and sizes are stored in millimetres, so the whole drag is computed from where
        // things started.
        _startRects = SelectedElements.ToDictionary(x => x.Id, x => new Rect(x.X, x.Y, x.W, x.H));
        _startFonts = SelectedElements.ToDictionary(x => x.Id, x => x switch
        {
            TextElement t => (t.FontSizePt, 0.0),
            BarcodeElement b => (0, b.TextSizePt),
            _ => (0, 0.0),
        });
    }

    private Rect BandRect() => new(_start, _cur);

    protected override void OnMouseMove(MouseEventArgs e)
    {
        var p = e.GetPosition(this);
        if (_mode == DragMode.None) { UpdateCursor(p); return; }
        _cur = p;
        if (!_moved && (Math.Abs(p.X - _start.X) > 2 || Math.Abs(p.Y - _start.Y) > 2)) _moved = true;
        // Both drag work and repaint wait until the 2-pixel threshold is passed.
        if (!_moved) return;
        // Holding Alt turns off all snapping for this step.
        bool free = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt);
        switch (_mode)
        {
            case DragMode.Move: DoMove(p, free); break;
            case DragMode.Resize: DoResize(p, free); break;
            // Each move rebuilds the selection from scratch: every element whose pixel rectangle
            // touches the band joins, along with its group.
            case DragMode.Band:
                var band = BandRect();
                Selected.Clear();
                foreach (var x in _doc.Elements)
                    if (band.IntersectsWith(ScreenRect(x))) AddWithGroup(x);
                SelectionChanged?.Invoke(this, EventArgs.Empty);
                break;
        }
        InvalidateVisual();
    }

    private void DoMove(Point p, bool free)
    {
        // The pointer's displacement since the press, converted to millimetres.
        double dx = (p.X - _start.X) / Zoom, dy = (p.Y - _start.Y) / Zoom;
        // Locked elements stay put even when selected.
        var sel = SelectedElements.Where(x => !x.Locked).ToList();
        if (sel.Count == 0) return;
        // Snapping acts on the union of the movable elements' starting rectangles, so the group
        // snaps as one block.
        var bound = Bounds(sel.Select(x => _startRects[x.Id]));
        _guidesX.Clear(); _guidesY.Clear();
        if (!free && SnapToObjects)
        {
            // The tolerance is 6 screen pixels whatever the zoom; at zoom 8 that is 0.75 mm.
            double tol = 6 / Zoom;
            var xTargets = new List<double> { 0, _doc.Stock.WidthMm / 2, _doc.Stock.WidthMm };
            var yTargets = new List<double> { 0, _doc.Stock.HeightMm / 2, _doc.Stock.HeightMm };
            // Every unselected element adds its near edge, centre and far edge as targets; the
            // stock edges and centre were added above.
            foreach (var o in _doc.Elements.Where(x => !Selected.Contains(x.Id)))
            { xTargets.AddRange([o.X, o.X + o.W / 2, o.X + o.W]); yTargets.AddRange([o.Y, o.Y + o.H / 2, o.Y + o.H]); }
            // The moved block's left edge, centre and right edge are all tested. Closest returns
            // the single nearest hit within tolerance.
            var xs = Closest([bound.X + dx, bound.X + dx + bound.Width / 2, bound.Right + dx], xTargets, tol);
            var ys = Closest([bound.Y + dy, bound.Y + dy + bound.Height / 2, bound.Bottom + dy], yTargets, tol);
            bool snappedX = !double.IsNaN(xs.target), snappedY = !double.IsNaN(ys.target);
            // Example: the left edge lands at 9.6 mm near a target at 10 mm with tolerance 0.75,
            // so dx grows by 0.4 and a guide is drawn at 10. An axis that finds no target falls
            // back to the grid.
            if (snappedX) { dx += xs.delta; _guidesX.Add(xs.target); }
            else if (SnapToGrid) dx = Math.Round((bound.X + dx) / GridStepMm) * GridStepMm - bound.X;
            if (snappedY) { dy += ys.delta; _guidesY.Add(ys.target); }
            else if (SnapToGrid) dy = Math.Round((bound.Y + dy) / GridStepMm) * GridStepMm - bound.Y;
        }
        else if (!free && SnapToGrid)
        {
            // Aligns the block's top-left corner to the grid. Example: bound.X 3.2 and dx 1.13
            // give 4.33, which rounds to 4.5 at a 0.5 mm step, so dx becomes 1.3.
            dx = Math.Round((bound.X + dx) / GridStepMm) * GridStepMm - bound.X;
            dy = Math.Round((bound.Y + dy) / GridStepMm) * GridStepMm - bound.Y;
        }
        foreach (var e in sel)
        {
            var r = _startRects[e.Id];
            // Every movable element gets the same offset from its own starting rectangle, rounded
            // to hundredths of a millimetre.
            e.X = Math.Round(r.X + dx, 2); e.Y = Math.Round(r.Y + dy, 2);
        }
        LiveEdit?.Invoke(this, EventArgs.Empty);
    }

    private void DoResize(Point p, bool free)
    {
        // More than one starting rectangle means the selection is scaled as a whole.
        if (_startRects.Count > 1) { DoResizeMany(p, free); return; }
        var e = SelectedElements.First();
        var r0 = _startRects[e.Id];
        // The pointer position in page millimetres. The dragged edge follows the pointer itself,
        // not a delta.
        double mx = (p.X - Origin.X) / Zoom, my = (p.Y - Origin.Y) / Zoom;
        if (!free && SnapToGrid) { mx = Math.Round(mx / GridStepMm) * GridStepMm; my = Math.Round(my / GridStepMm) * GridStepMm; }
        double left = r0.Left, top = r0.Top, right = r0.Right, bottom = r0.Bottom;
        // Each handle moves only its own edges. The opposite edge stays fixed, with a minimum size
        // of 0.5 mm; dragging a left handle past the right edge stops 0.5 mm short of it.
        if (_handle is 0 or 6 or 7) left = Math.Min(mx, right - .5);
        if (_handle is 2 or 3 or 4) right = Math.Max(mx, left + .5);
        if (_handle is 0 or 1 or 2) top = Math.Min(my, bottom - .5);
        if (_handle is 4 or 5 or 6) bottom = Math.Max(my, top + .5);

        // Proportional drag on a corner handle.
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && _handle is 0 or 2 or 4 or 6 && r0.Height > 0)
        {
            double ratio = r0.Width / r0.Height;
            double w = right - left, h = bottom - top;
            // The excess dimension is shrunk to match the starting ratio, anchored at the opposite
            // corner. Example: starting at 20 × 10 (ratio 2) and dragged to 30 × 20, w/h = 1.5 is
            // below 2, so h becomes 15.
            if (w / h > ratio) w = h * ratio; else h = w / ratio;
            if (_handle is 0 or 6) left = right - w; else right = left + w;
            if (_handle is 0 or 2) top = bottom - h; else bottom = top + h;
        }

        e.X = Math.Round(left, 2); e.Y = Math.Round(top, 2);
        e.W = Math.Round(right - left, 2); e.H = Math.Round(bottom - top, 2);
        LiveEdit?.Invoke(this, EventArgs.Empty);
    }

    private void DoResizeMany(Point p, bool free)
    {
        var sel = SelectedElements.Where(x => _startRects.ContainsKey(x.Id)).ToList();
        var bound = Bounds(sel.Select(x => _startRects[x.Id]));
        // A zero-width or zero-height bound would make the scale factors divide by zero, so the
        // step is skipped.
        if (bound.Width <= 0 || bound.Height <= 0) return;
        double mx = (p.X - Origin.X) / Zoom, my = (p.Y - Origin.Y) / Zoom;
        if (!free && SnapToGrid) { mx = Math.Round(mx / GridStepMm) * GridStepMm; my = Math.Round(my / GridStepMm) * GridStepMm; }
        double left = bound.Left, top = bound.Top, right = bound.Right, bottom = bound.Bottom;
        // The same edge rules as for a single element apply to the union bound, with a 1 mm
        // minimum.
        if (_handle is 0 or 6 or 7) left = Math.Min(mx, right - 1);
        if (_handle is 2 or 3 or 4) right = Math.Max(mx, left + 1);
        if (_handle is 0 or 1 or 2) top = Math.Min(my, bottom - 1);
        if (_handle is 4 or 5 or 6) bottom = Math.Max(my, top + 1);

        // Corner handles can't be proportional for a selection: elements may share neither
        // ratio. Shift fits the selection's own ratio as a whole instead.
        bool corner = _handle is 0 or 2 or 4 or 6;
        if (corner && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            double ratio = bound.Width / bound.Height;
            double w = right - left, h = bottom - top;
            if (w / h > ratio) w = h * ratio; else h = w / ratio;
            if (_handle is 0 or 6) left = right - w; else right = left + w;
            if (_handle is 0 or 2) top = bottom - h; else bottom = top + h;
        }
        // Scale factors map the starting bound onto the new one. Example: a bound from 0 to 20 mm
        // dragged right to 30 gives sx 1.5.
        double sx = (right - left) / bound.Width, sy = (bottom - top) / bound.Height;
        // Corner drags scale text with the geometry, by the geometric mean — otherwise a
        // lopsided drag would make the text disagree with its own label with every scan.
        double f = corner ? Math.Sqrt(sx * sy) : 1;
        foreach (var e in sel)
        {
            var r = _startRects[e.Id];
            // Each element keeps its relative place in the bound. With sx 1.5, an element at X 10,
            // W 5 moves to X 15, W 7.5.
            e.X = Math.Round(left + (r.X - bound.X) * sx, 2);
            e.Y = Math.Round(top + (r.Y - bound.Y) * sy, 2);
            e.W = Math.Round(Math.Max(.1, r.Width * sx), 2);
            e.H = Math.Round(Math.Max(.1, r.Height * sy), 2);
            var (fs, ts) = _startFonts.TryGetValue(e.Id, out var f0) ? f0 : (0, 0);
            // Font sizes scale from their snapshot. Text is clamped to 2–400 pt and barcode text
            // to 4–30 pt, rounded to a tenth.
            if (e is TextElement t && fs > 0) t.FontSizePt = Math.Round(Math.Clamp(fs * f, 2, 400), 1);
            if (e is BarcodeElement bc && ts > 0) bc.TextSizePt = Math.Round(Math.Clamp(ts * f, 4, 30), 1);
        }
        LiveEdit?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns the signed shift from an edge to its nearest target within tolerance; ties keep the
    /// first pair found. With no hit, target is NaN and delta is double.MaxValue, so callers check
    /// the target before using delta.
    /// </summary>
    private static (double delta, double target) Closest(double[] edges, List<double> targets, double tol)
    {
        double best = double.MaxValue, bestT = double.NaN;
        foreach (var e in edges)
            foreach (var t in targets)
            {
                double d = t - e;
                if (Math.Abs(d) < Math.Abs(best) && Math.Abs(d) <= tol)
                { best = d; bestT = t; }
            }
        return (best, bestT);
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        // The mode is read before it is reset, so release can still tell what kind of drag ended.
        var mode = _mode;
        _mode = DragMode.None;
        ReleaseMouseCapture();
        _guidesX.Clear(); _guidesY.Clear();
        // Band drags and clicks that never passed the threshold raise no Edited.
        if (_moved && mode is DragMode.Move or DragMode.Resize)
            Edited?.Invoke(mode == DragMode.Move ? "move" : "resize");
        InvalidateVisual();
    }

    protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
    {
        var p = e.GetPosition(this);
        var hit = HitElement(p);
        // Right-clicking outside the selection selects the hit element; right-clicking inside it
        // keeps the current multi-selection for the menu.
        if (hit != null && !Selected.Contains(hit.Id)) SelectOnly([hit]);
        ContextRequested?.Invoke(p);
        e.Handled = true;
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        // Ctrl+wheel zooms; plain wheel scrolls (the view is the surrounding scroller).
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
        {
            // Passes the raw wheel delta; the handler decides the zoom step.
            ZoomRequested?.Invoke(e.Delta);
            e.Handled = true;
            return;
        }
        base.OnMouseWheel(e);
    }

    /// <summary>
    /// Only used while no drag is active. Resize cursors match each handle's diagonal or axis, and
    /// a locked element shows the plain arrow instead of the move cursor.
    /// </summary>
    private void UpdateCursor(Point p)
    {
        if (HitRotate(p))
        { Cursor = Cursors.Hand; ToolTip = "Rotate 90° (Shift: the other way)"; return; }
        ToolTip = null;
        int h = HitHandle(p);
        Cursor = h switch
        {
            0 or 4 => Cursors.SizeNWSE,
            2 or 6 => Cursors.SizeNESW,
            1 or 5 => Cursors.SizeNS,
            3 or 7 => Cursors.SizeWE,
            _ => HitElement(p) is { Locked: false } ? Cursors.SizeAll : Cursors.Arrow,
        };
    }
}
