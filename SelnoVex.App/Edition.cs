/*
 * Decides what the current licence allows, reading it from AppServices on every call. The Require
 * gates return at once when allowed. Otherwise they show the upgrade or registration window and
 * then read the licence again, so a key or trial taken up in that window passes the same call.
 * CanPrintDesign and CanSaveNewLabel check registration first and ask for Pro only when Lite's
 * limits are passed. PrintProblem gives the printing verdict as text without opening any window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelnoVex.Core.Licensing;
using SelnoVex.Core.Model;

namespace SelnoVex.App;

/// <summary>
/// The Lite / Pro line and the registration gate. The paid features, more than one
/// printer and more than ten saved labels need Pro; printing for customers and
/// editing settings need a licence key entered against this PC.
/// </summary>
public static class Edition
{
    /// <summary>True when Pro is unlocked on this PC.</summary>
    public static bool IsPro => AppServices.IsPro;

    /// <summary>True when the PC's own licence key is what is letting this PC print for customers.</summary>
    public static bool IsRegistered => AppServices.License.IsRegistered;

    public static string ProductName => IsPro ? "SelnoVex Designer Pro" : "SelnoVex Designer Lite";

    /// <summary>Gate for the paid features. Offers the Pro trial / key window.</summary>
    public static bool RequirePro(Window owner, string feature)
    {
        if (IsPro) return true;
        UpgradeWindow.ShowFor(owner, feature);
        // Read again after the window closes, so a trial started or key entered there counts at
        // once. Closing the window with nothing changed returns false.
        return IsPro;
    }

    /// <summary>Gate for printing for customers and for editing settings.</summary>
    public static bool RequireRegistered(Window owner)
    {
        if (IsRegistered) return true;
        RegisterWindow.ShowFor(owner);
        return IsRegistered;
    }

    /// <summary>
    /// May this label be printed for a customer? The PC must be registered, and
    /// a label that uses Pro features needs Pro.
    /// </summary>
    public static bool CanPrintDesign(Window owner, LabelDocument doc)
    {
        // Registration is checked before Pro, so an unregistered PC sees the registration window,
        // never the upgrade window.
        if (!RequireRegistered(owner)) return false;
        if (IsPro) return true;
        // Lite asks for Pro only when the label really uses Pro features. Their names are joined
        // with ", " in the prompt.
        var used = LiteRules.ProFeaturesUsed(doc);
        return used.Count == 0
            || RequirePro(owner, "This label uses " + string.Join(", ", used));
    }

    /// <summary>
    /// Why this label cannot be printed at all right now, shown when somebody tries,
    /// or an empty string when it can be.
    /// </summary>
    public static string PrintProblem(LabelDocument doc)
    {
        // Gives the same verdict as CanPrintDesign with no windows. When the PC is unregistered,
        // the licence's own message explains why.
        if (!IsRegistered) return AppServices.License.Message;
        if (IsPro) return "";
        var used = LiteRules.ProFeaturesUsed(doc);
        return used.Count == 0 ? ""
            : "This label uses " + string.Join(", ", used) + ". That needs SelnoVex Designer Pro.";
    }

    /// <summary>Lite saves up to ten labels; asks for Pro when you try to save an eleventh.</summary>
    public static bool CanSaveNewLabel(Window owner)
    {
        if (!RequireRegistered(owner)) return false;
        if (IsPro) return true;
        // Counts every saved template. With nine saved the save passes; with ten, the eleventh
        // prompts for Pro.
        return AppServices.Db.ListTemplates().Count < 10
            || RequirePro(owner, "Lite keeps up to 10 saved labels. "
                 + "Delete one you no longer need, or get Pro for as many as you like");
    }

    /// <summary>Lite has one printer; asks for Pro to add a second.</summary>
    public static bool CanAddPrinter(Window owner)
    {
        // Lite passes only while no printer exists. Unlike the other checks, no registration is
        // needed here.
        return IsPro || AppServices.Db.ListPrinters().Count < 1
               || RequirePro(owner, "More than one printer");
    }

    /// <summary>A small orange PRO marker for the title bar/ribbon.</summary>
    public static Border Badge()
    {
        var b = new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(239, 108, 0)),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(5, 0, 5, 1),
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        b.Child = new TextBlock { Text = "PRO", Foreground = Brushes.White, FontSize = 10, FontWeight = FontWeights.Bold };
        return b;
    }

    /// <summary>
    /// FindResource throws when the key is missing, and the cast throws when the resource is not a
    /// Brush.
    /// </summary>
    internal static Brush Res(string key) => (Brush)System.Windows.Application.Current.FindResource(key);
    internal static System.Windows.Style? StyleOf(string key) => (System.Windows.Style?)System.Windows.Application.Current.FindResource(key);
}
