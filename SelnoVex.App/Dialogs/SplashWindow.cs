/*
 * Shows a borderless, topmost splash card while the app starts, managed through one static
 * instance. Open creates and shows the card, Status changes its text line, and CloseAsync closes
 * it after a minimum display time. Open and Status both flush pending UI work, so the card paints
 * even while startup keeps the thread busy. If Open failed or was never called, Status and
 * CloseAsync do nothing.
 */
namespace SelnoVex.App.Dialogs;

/// <summary>Splash screen: logo image plus version, a status line and an indeterminate progress bar.</summary>
public sealed class SplashWindow : Window
{
    private readonly TextBlock _status;
    private readonly System.Diagnostics.Stopwatch _shown;
    /// <summary>
    /// The open splash, or null when none is shown or it has begun closing; every static member
    /// goes through it.
    /// </summary>
    private static SplashWindow? _current;

    private SplashWindow()
    {
        // Started first so CloseAsync can measure how long the card has been visible.
        _shown = System.Diagnostics.Stopwatch.StartNew();
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SizeToContent = SizeToContent.WidthAndHeight;
        ShowInTaskbar = true;
        Topmost = true;
        Title = "SelnoVex Designer Pro";
        // The same icon the app uses, so the taskbar isn't blank while we show.
        try { Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/app.ico")); } catch { }

        // White card: logo on top, version, progress, and the brand bar at the bottom.
        var stack = new StackPanel();
        stack.Children.Add(new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/splash.png")), Width = 760, Height = 262, Margin = new Thickness(0, 8, 0, 0), Stretch = System.Windows.Media.Stretch.Uniform, SnapsToDevicePixels = true });
        var info = new StackPanel { Background = Brushes.White };
        var version = typeof(SplashWindow).Assembly.GetName().Version;
        // Shows only the major, minor and build numbers; when the assembly has no version, the
        // line stays empty.
        info.Children.Add(new TextBlock { Text = version is null ? "" : $"Version {version.Major}.{version.Minor}.{version.Build}", FontSize = 13, FontWeight = FontWeights.SemiBold,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(7, 17, 31)), HorizontalAlignment = HorizontalAlignment.Center });
        _status = new TextBlock { Text = "Starting…", Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(91, 102, 118)),
            FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 6) };
        info.Children.Add(_status);
        info.Children.Add(new System.Windows.Controls.ProgressBar { IsIndeterminate = true, Height = 4, Width = 420, BorderThickness = new Thickness(0),
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(238, 90, 36)),
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(241, 243, 246)), Margin = new Thickness(0, 0, 0, 18) });
        stack.Children.Add(info);
        stack.Children.Add(new Border { Height = 6, CornerRadius = new CornerRadius(0, 0, 9, 9), Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(238, 90, 36)) });

        Content = new Border
        {
            Child = stack, Background = Brushes.White, CornerRadius = new CornerRadius(10),
            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(217, 222, 229)), BorderThickness = new Thickness(1),
            ClipToBounds = true,
            Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 24, ShadowDepth = 4, Opacity = 0.25 },
            Margin = new Thickness(16)
        };
    }

    public static void Open()
    {
        // A failure while creating or showing the card leaves no instance, so later calls do
        // nothing.
        try { _current = new SplashWindow(); _current.Show(); Pump(); }
        catch { _current = null; } // the splash is decoration; never block startup on it
    }

    public static void Status(string text)
    {
        if (_current is null) return;
        _current._status.Text = text;
        Pump();
    }

    /// <summary>Closes after at least <paramref name="minimumMs"/> so it's visible, not a flicker.</summary>
    public static async Task CloseAsync(int minimumMs = 1200)
    {
        var s = _current;
        if (s is null) return;
        // Cleared before waiting, so Status calls made during the delay are ignored and a second
        // CloseAsync returns at once.
        _current = null;
        // With the default 1200 ms and 500 ms already shown, it waits 700 ms; after 1500 ms the
        // result is negative and it closes immediately.
        var remaining = minimumMs - (int)s._shown.ElapsedMilliseconds;
        if (remaining > 0) await Task.Delay(remaining);
        s.Topmost = false;
        s.Close();
    }

    /// <summary>
    /// Invoking an empty action at Background priority blocks until queued work of higher priority,
    /// such as layout and rendering, has run, so a new status line is drawn before control returns.
    /// </summary>
    private static void Pump() => System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
}
