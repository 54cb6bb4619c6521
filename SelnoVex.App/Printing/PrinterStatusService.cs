/*
 * Asks a printer whether it can print before a job is sent, and tells staff what to fix. Only
 * network printers answer a status query; for the others the state is Unknown and printing goes
 * ahead. ConfirmRoll warns when the label does not match the roll loaded in the printer.
 */
using SelnoVex.App.Dialogs;
using SelnoVex.Core.Model;
using SelnoVex.Core.Printing;

namespace SelnoVex.App.Printing;

public static class PrinterStatusService
{
    public static async Task<PrinterStatusInfo> CheckAsync(PrinterProfile p, CancellationToken ct, bool log)
    {
        var st = p.Connection == PrinterConnection.Network
            ? await PrinterStatusQuery.QueryNetworkAsync(p.Host, p.Port, p.Language, ct: ct)
            : PrinterStatusInfo.Unknown("status is read from network printers only");
        if (log) App.Log($"Printer status {p.Name}: {st.State} ({st.Detail})");
        return st;
    }

    /// <summary>True when the job may go: the check is off, the printer is ready or silent, or
    /// staff fixed the problem and asked again. False when they cancel.</summary>
    public static async Task<bool> EnsureReadyAsync(Window owner, PrinterProfile p, Action<string>? progress = null)
    {
        if (!p.CheckStatus) return true;
        while (true)
        {
            progress?.Invoke("Checking " + p.Name + "…");
            var st = await CheckAsync(p, default, true);
            if (st.CanPrint) return true;
            if (ChoiceDialog.Show(owner, "Printer not ready", p.Name + ": " + st.Message, "Try again", "Cancel") != 0)
                return false;
        }
    }

    /// <summary>True when the label matches the loaded roll, or staff choose to print anyway.</summary>
    public static bool ConfirmRoll(Window owner, PrinterProfile p, LabelStock stock) =>
        p.CurrentRoll?.Mismatch(stock, p.Name) is not { } msg
        || ChoiceDialog.Show(owner, "Label roll", msg, "Print anyway", "Cancel") == 0;
}
