/*
 * Holds the printer-target entries for a dropdown, whose display text depends on their kind, and
 * the data rows a user can edit before printing. The rows raise change notifications so bound
 * views update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Printing;
using System.Windows;
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Dialogs;

/// <summary>One printer-target choice in the dropdown.</summary>
public sealed class PrinterChoice
{
    public enum Kinds { LabelPrinter, Sheet, File, Driver }
    public Kinds Kind { get; init; }
    public PrinterProfile? Profile { get; init; }
    public string? DriverPrinter { get; init; }            // a real Windows driver printer name

    /// <summary>
    /// Any kind other than Driver, Sheet or File, including LabelPrinter, falls to the last arm, so
    /// it needs Profile set or the null-forgiving access throws.
    /// </summary>
    public override string ToString() => Kind switch
    {
        Kinds.Driver => $"{DriverPrinter}   (Windows driver · exact label size)",
        Kinds.Sheet => "A4 / sticker sheets on a normal Windows printer…",
        Kinds.File => "Save as a printer file (.prn)…",
        _ => $"{Profile!.Name}   ({Profile.Describe()})",
    };
}

public sealed class PrintRowItem : INotifyPropertyChanged
{
    private bool _include = true;
    private int _qty = 1;

    public IReadOnlyDictionary<string, string> Row { get; init; } = null!;
    public string Title { get; init; } = "";
    public string Details { get; init; } = "";

    public bool Include { get => _include; set { _include = value; On(); } }
    /// <summary>
    /// Out-of-range values are clamped: 12000 becomes 9999 and -3 becomes 0. The event fires even
    /// when the value is unchanged.
    /// </summary>
    public int Qty { get => _qty; set { _qty = Math.Clamp(value, 0, 9999); On(); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills n with the calling setter's property name, so the event reports
    /// Include or Qty.
    /// </summary>
    private void On([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
