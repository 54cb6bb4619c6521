/*
 * Rows the database lists: saved templates, operators, print history and the audit trail.
 */
namespace SelnoVex.Core.Data;

public sealed class TemplateInfo
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
    public DateTime Updated { get; set; }
    public byte[]? Thumbnail { get; set; }
    public string SizeText { get; set; } = "";
    public double WidthMm { get; set; }
    public double HeightMm { get; set; }
}

public sealed class AppUser
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public UserRole Role { get; set; } = UserRole.Staff;
    public string PinHash { get; set; } = "";
    public bool Active { get; set; } = true;
    public bool IsAdmin => Role == UserRole.Admin;
    public override string ToString() => Name;
}

public sealed class PrintHistoryEntry
{
    public long Id { get; set; }
    public DateTime Time { get; set; } = DateTime.Now;
    public string UserName { get; set; } = "";
    public long? TemplateId { get; set; }
    public string TemplateName { get; set; } = "";
    public string PrinterName { get; set; } = "";
    public int LabelCount { get; set; }
    public string Summary { get; set; } = "";
    public string JobJson { get; set; } = "";
}

public sealed class AuditEntry
{
    public long Id { get; set; }
    public DateTime Time { get; set; }
    public string User { get; set; } = "";
    public string Action { get; set; } = "";
    public string Details { get; set; } = "";
}
