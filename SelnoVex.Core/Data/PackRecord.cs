/*
 * One packed and labelled item as the pack log keeps it. Sale type, price source and check are
 * stored as the names of their Weighing enums.
 */
namespace SelnoVex.Core.Data;

public sealed class PackRecord
{
    public long Id { get; set; }
    public DateTime Time { get; set; } = DateTime.Now;
    public string Station { get; set; } = "";
    public string Operator { get; set; } = "";
    public long? ProductId { get; set; }
    public string ProductName { get; set; } = "";
    public string Plu { get; set; } = "";
    public string SaleType { get; set; } = "";
    public decimal NetG { get; set; }
    public decimal TareG { get; set; }
    public decimal? PricePerKg { get; set; }
    public decimal? Total { get; set; }
    public bool PriceShown { get; set; }
    public string PriceSource { get; set; } = "";
    public decimal? NominalG { get; set; }
    public string Check { get; set; } = "";
    public int? Pieces { get; set; }
    public string Batch { get; set; } = "";
    public string DateMark { get; set; } = "";
    public string Barcode { get; set; } = "";
    public long PackNo { get; set; }
    public int Labels { get; set; } = 1;
    public string TemplateName { get; set; } = "";
    public string PrinterName { get; set; } = "";
    public bool ManualWeight { get; set; }
    public bool Voided { get; set; }
    public string VoidReason { get; set; } = "";
    public string VoidedBy { get; set; } = "";
    public string RowJson { get; set; } = "";
    public decimal? OriginalTotal { get; set; }
    public string Reduction { get; set; } = "";
    public string TraceRef { get; set; } = "";
    public long? TotalId { get; set; }

    /// <summary>The net weight for lists and the audit trail, e.g. "452 g" or "1.250 kg".</summary>
    public string NetText => SelnoVex.Core.Weighing.PackCalculator.FormatWeight(NetG);
    public string TotalText => Total?.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) ?? "";
}
