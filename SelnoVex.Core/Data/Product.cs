/*
 * One product of the catalogue: the standard columns as properties and every other field in
 * Extra. SetField and ToRow move a product to and from a field row keyed by field name.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelnoVex.Core.Data;

public class Product : INotifyPropertyChanged
{
    private bool _selected;
    private int _printQty = 1;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Ticked for printing on the print station; not stored.</summary>
    [JsonIgnore]
    public bool Selected { get => _selected; set { _selected = value; PropertyChanged?.Invoke(this, new(nameof(Selected))); } }

    /// <summary>How many labels the print station prints of it; not stored.</summary>
    [JsonIgnore]
    public int PrintQty { get => _printQty; set { _printQty = value; PropertyChanged?.Invoke(this, new(nameof(PrintQty))); } }

    public long Id { get; set; }
    public string Sku { get; set; } = "";
    public string Barcode { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string Size { get; set; } = "";
    public string Price { get; set; } = "";
    public string WasPrice { get; set; } = "";
    public string Offer { get; set; } = "";
    public string UnitQty { get; set; } = "";
    public string Unit { get; set; } = "";
    public string Ingredients { get; set; } = "";
    public string Allergens { get; set; } = "";
    public string Category { get; set; } = "";
    public string Supplier { get; set; } = "";
    public DateTime Updated { get; set; }
    public DateTime? PriceChanged { get; set; }
    public Dictionary<string, string> Extra { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The field keys held in the standard columns.</summary>
    public static readonly string[] StandardFields =
    {
        "sku", "barcode", "name", "description", "size", "price", "was_price", "offer",
        "unit_qty", "unit", "ingredients", "allergens", "category", "supplier"
    };

    /// <summary>Extra as the JSON object stored in the extra column.</summary>
    public string ExtraJson => JsonSerializer.Serialize(Extra);

    /// <summary>Sets a standard field by key, or else the extra column of that key. Null is stored as "".</summary>
    public void SetField(string key, string? value)
    {
        value ??= "";
        switch (key.ToLowerInvariant())
        {
            case "sku": Sku = value; break;
            case "barcode": Barcode = value; break;
            case "name": Name = value; break;
            case "description": Description = value; break;
            case "size": Size = value; break;
            case "price": Price = value; break;
            case "was_price": WasPrice = value; break;
            case "offer": Offer = value; break;
            case "unit_qty": UnitQty = value; break;
            case "unit": Unit = value; break;
            case "ingredients": Ingredients = value; break;
            case "allergens": Allergens = value; break;
            case "category": Category = value; break;
            case "supplier": Supplier = value; break;
            default: Extra[key] = value; break;
        }
    }

    /// <summary>The product as one field row: the extra columns, then the standard fields.</summary>
    public Dictionary<string, string> ToRow()
    {
        var row = new Dictionary<string, string>(Extra, StringComparer.OrdinalIgnoreCase);
        string[] values = { Sku, Barcode, Name, Description, Size, Price, WasPrice, Offer, UnitQty, Unit,
                            Ingredients, Allergens, Category, Supplier };
        for (int i = 0; i < StandardFields.Length; i++) row[StandardFields[i]] = values[i];
        return row;
    }
}
