/*
 * One product of the catalogue: the standard columns as properties and every other field in
 * Extra. SetField and ToRow move a product to and from a field row keyed by field name.
 */
using System.Text.Json;

namespace SelnoVex.Core.Data;

public class Product
{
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
}
