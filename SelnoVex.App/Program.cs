/*
 * Runs Velopack's start-up hook with updates applied automatically before the WPF App is built; if
 * the hook throws, the message is logged and start-up carries on.
 */
using SelnoVex.App.Dialogs;
using System.Windows;
using System.Windows.Threading;

namespace SelnoVex.App;

/// <summary>Our start-up comes through Velopack first (a broken install can
/// repair itself then) before the window exists.</summary>
public static class Program
{
    /// <summary>
    /// WPF needs a single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            Velopack.VelopackApp.Build()
                .SetAutoApplyOnStartup(true)
                .Run();
        }
        catch (Exception ex) { App.Log("Installer start-up: " + ex.Message); }

        var application = new App();
        application.InitializeComponent();
        application.Run();
    }
}
