/*
 * Holds a whole label design and moves it to and from JSON, repairing missing sections and element
 * ids on load. Clone is a JSON round trip, so a copy goes through the same repairs as a file.
 * ForTarget works on such a clone and adapts it to a print target. It resizes the sheet grid,
 * removes or restores the stock's gap, sets the print resolution, and rescales fixed-width
 * barcodes so they keep their physical size.
 */
using System.Text.Json;

namespace SelnoVex.Core.Model;

/// <summary>
/// A complete label design. Serialised to JSON (.jtlbl) — human readable, diffable,
/// and safe for a future server sync to store as text.
/// </summary>
public class LabelDocument
{
    /// <summary>
    /// Shared by ToJson and FromJson, so enums are written and read as their names, and no property
    /// is left out of the file for holding a default or null.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never,
    };

    public int FormatVersion { get; set; } = 1;

    public string Name { get; set; } = "Untitled label";

    /// <summary>Free-text category used in the library view, e.g. "Barcode", "Packaging".</summary>
    public string Category { get; set; } = "General";

    public LabelStock Stock { get; set; } = new();

    /// <summary>Complete A4 layout: one or more columns of this stock. Ignored elsewhere.</summary>
    public SheetLayout Sheet { get; set; } = new();

    /// <summary>Print resolution of the stock. 203 dpi on thermal; 300 is used on an A4 page,
    /// where the raster is sent as an image and can be much finer.</summary>
    public int Dpi { get; set; } = 203;

    /// <summary>Elements in draw order — index 0 sits at the back.</summary>
    public List<LabelElement> Elements { get; set; } = new();

    /// <summary>
    /// Backing field so that a null assigned through the setter, such as a null in a file, becomes
    /// an empty margins object instead of null.
    /// </summary>
    private LabelMargins _margins = new();

    /// <summary>The inside margin — no element is expected to cross it.</summary>
    public LabelMargins Margins
    {
        get => _margins;
        set => _margins = value ?? new LabelMargins();
    }

    /// <summary>When set, staff cannot edit the label. False by default.</summary>
    public bool LockedForStaff { get; set; }

    /// <summary>Preview-data JSON object for template bindings, e.g. {"name":"Mushroom Pâté 200g","price":"3.95"}.</summary>
    public string SampleData { get; set; } = "";

    /// <summary>Where this label is printed. Switching it reflows the design: on paper it becomes
    /// a complete A4 layout of its stock; on the thermal printer it goes back to one label per
    /// roll. Nothing is lost either way — the JSON keeps both the stock and the sheet.</summary>
    public PrintTarget Target { get; set; }

    private CounterSettings _counter = new();

    /// <summary>
    /// A null is replaced by fresh default settings, so code reading Counter needs no null check.
    /// </summary>
    public CounterSettings Counter
    {
        get => _counter;
        set => _counter = value ?? new CounterSettings();
    }

    /// <summary>
    /// A scanned form printed behind the label, as embedded image bytes. It is design-time
    /// only — shown faintly while designing and never printed — so that text and boxes can be
    /// overlaid onto an existing paper form. The file itself is not kept, a copy lives inside
    /// the label.
    /// </summary>
    public string PreprintedImage { get; set; } = "";

    /// <summary>
    /// A printer-only copy of this design re-worked for the target: on A4 the stock becomes a
    /// single label with no gap, laid out in a sheet grid; on the thermal printer a label gets
    /// its gap back on a roll. Applied at print time only, so the user's own design is never
    /// overwritten.
    /// </summary>
    public LabelDocument ForTarget(PrintTarget target)
    {
        var d = Clone();
        // Read from the original design's target before the clone's target is overwritten. It
        // decides whether the stored sheet grid may be reused and whether the name gets an A4
        // suffix.
        var fromSheet = Target == PrintTarget.A4Sheet;
        var priorDpi = d.Dpi;
        d.Target = target;
        if (target == PrintTarget.A4Sheet)
        {
            // Keep the user's chosen layout if it holds the stock, otherwise size one to fit.
            if (!fromSheet || !d.Sheet.Fits(d.Stock))
                d.Sheet = SheetLayout.AutoFit(d.Stock);
            // On a sheet each label is one cell of the grid, so the stock is reduced to a single
            // column with no gap between labels.
            d.Stock.Columns = 1; d.Stock.GapMm = 0;
            // This only raises the resolution, so a design already above 300 dpi keeps its own. A
            // barcode of 2 dots per module drawn at 203 dpi becomes round(2 × 300 / 203) = 3 dots
            // in the rescale below.
            d.Dpi = Math.Max(d.Dpi, 300);
            if (!fromSheet && !d.Name.EndsWith("(A4)")) d.Name = d.Name.Replace(" (thermal)", "") + " (A4)";
        }
        else
        {
            // A gap is only added when the stock has none: 3 mm for stocks 89 mm wide or more, 2
            // mm otherwise. Moving to the thermal printer sets 203 dpi whatever the design had.
            if (d.Stock.GapMm <= 0) d.Stock.GapMm = d.Stock.WidthMm >= 89 ? 3 : 2;
            d.Dpi = 203;
            d.Name = d.Name.Replace(" (A4)", "");
        }

        // Barcode modules are dots, so their physical size follows the DPI. When the resolution
        // changes, rescale the module width so the symbol keeps its size rather than letting one
        // edited at 203 dpi print 48% larger at 300.
        if (d.Dpi != priorDpi && priorDpi > 0)
            foreach (var b in d.Elements.OfType<BarcodeElement>().Where(b => !b.FitWidth))
                b.ModuleDots = Math.Max(1, (int)Math.Round(b.ModuleDots * (double)d.Dpi / priorDpi, MidpointRounding.AwayFromZero));
        return d;
    }

    public string ToJson() => JsonSerializer.Serialize(this, JsonOptions);

    public static LabelDocument FromJson(string json)
    {
        // A JSON literal null deserialises to null and is reported as not a label file, while
        // malformed JSON throws from the serializer itself.
        var doc = JsonSerializer.Deserialize<LabelDocument>(json, JsonOptions)
                  ?? throw new InvalidDataException("Not a label file.");
        doc.Stock ??= new LabelStock();      // tolerate hand-edited files missing sections
        doc.Sheet ??= new SheetLayout();
        doc.Elements ??= new List<LabelElement>();
        foreach (var e in doc.Elements)     // ids must exist for per-element placeholder wiring
            if (string.IsNullOrEmpty(e.Id)) e.Id = LabelElement.NewId();
        return doc;
    }

    /// <summary>
    /// Serialising and reading back gives a deep copy that shares no lists or elements with this
    /// document, at the cost of a full JSON pass.
    /// </summary>
    public LabelDocument Clone() => FromJson(ToJson());
}
