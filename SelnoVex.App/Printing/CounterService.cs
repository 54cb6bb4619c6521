/*
 * Works out each label design's counter start number and stores it as a per-template setting in
 * AppServices.Db. Next reads the stored value or falls back to the design's Initial. Ask starts
 * from Next and may prompt the user at print time. AfterPrint writes the number that follows a
 * finished print. The counter is handled only when a text or barcode element contains a "{counter"
 * token.
 */
using SelnoVex.Core.Model;

namespace SelnoVex.App.Printing;

public static class CounterService
{
    /// <summary>
    /// One setting per template id, for example "counter_42".
    /// </summary>
    private static string Key(long templateId) => "counter_" + templateId;

    /// <summary>Does this label use any counter token?</summary>
    public static bool Uses(LabelDocument? d)
        => d != null && d.Elements.Any(e =>
            (e is TextElement t && t.Text is { } x && x.Contains("{counter", StringComparison.OrdinalIgnoreCase)) ||
            (e is BarcodeElement b && b.Data is { } s && s.Contains("{counter", StringComparison.OrdinalIgnoreCase)));

    /// <summary>The first number this print should start at.</summary>
    public static long Next(long? templateId, LabelDocument? doc)
    {
        var c = doc?.Counter ?? new CounterSettings();
        // The saved value counts only when Remember is on, the design has a template id, and the
        // setting parses as a number. Otherwise Initial is used.
        if (c.Remember && templateId != null && long.TryParse(AppServices.Db.GetSetting(Key(templateId.Value)), out long saved))
            return saved;
        return c.Initial;
    }

    public static void SetNext(long templateId, long next) => AppServices.Db.SetSetting(Key(templateId), next.ToString());

    /// <summary>Ask the starting number (if configured). Returns null if the user cancels.</summary>
    public static long? Ask(System.Windows.Window owner, long? templateId, LabelDocument? doc)
    {
        long next = Next(templateId, doc);
        // There is no prompt when no document is given, prompting is off, or no element uses a
        // counter. In those cases the computed start is returned.
        if (doc == null || !doc.Counter.PromptAtPrint || !Uses(doc)) return next;
        var c = doc.Counter;
        while (true)
        {
            string? v = Dialogs.InputDialog.Ask(owner, "Counter",
                string.IsNullOrWhiteSpace(c.PromptText) ? "First number" : c.PromptText, next.ToString());
            if (v == null) return null;
            v = v.Trim();
            // A blank entry keeps the suggested number unless a value is required. In that case
            // the dialog reopens after a notice.
            if (v.Length == 0)
            {
                if (!c.ValueRequired) return next;
                System.Windows.MessageBox.Show(owner, "Enter the first number to print.", "Counter",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                continue;
            }
            if (long.TryParse(v, out long n)) return n;
            // Anything that doesn't parse as a long loops back to the dialog, which shows the
            // previous suggestion again.
            System.Windows.MessageBox.Show(owner, "Enter a whole number, e.g. 1001.", "Counter",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
    }

    /// <summary>After a successful print, advance the stored next from the counter's step.</summary>
    public static void AfterPrint(long? templateId, LabelDocument? doc, long start, long labels)
    {
        if (templateId == null || !Uses(doc)) return;
        // The next number comes from CounterSettings.NextAfter. It is written even when Remember
        // is off, but Next reads it back only when Remember is on.
        AppServices.Db.SetSetting(Key(templateId.Value), (doc?.Counter ?? new CounterSettings()).NextAfter(start, labels).ToString());
    }
}
