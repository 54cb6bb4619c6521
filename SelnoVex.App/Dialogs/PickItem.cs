/*
 * Holds the data behind one picker card. Almost every value is set once at creation; only the
 * thumbnail and the favourite state can change afterwards, and each change raises a notification
 * so bound cards refresh.
 */
using System.ComponentModel;
// using SelnoVex.Core.Geometry;  (no such namespace; nothing in this file needs it)

namespace SelnoVex.App.Dialogs;

/// <summary>Card data for the size and template pickers: name, preview, size and description,
/// source, favourite and locked state.</summary>
public sealed class PickItem : INotifyPropertyChanged
{
    private System.Windows.Media.ImageSource? _thumb;
    /// <summary>
    /// Raises a change so a thumbnail assigned after the card is bound still appears.
    /// </summary>
    public System.Windows.Media.ImageSource? Thumb { get => _thumb; set { _thumb = value; Changed(nameof(Thumb)); } }
    public string Name { get; init; } = "";
    public string Size { get; init; } = "";
    public string Desc { get; init; } = "";
    public string Tip { get; init; } = "";  // hover tooltip
    public double WidthMm { get; init; }     // size in mm
    public double HeightMm { get; init; }
    public string Sub { get; init; } = "";   // source of the item
    public int Order { get; init; }
    public string Key { get; init; } = "";
    public IReadOnlyList<string> Groups { get; init; } = []; // filter terms
    public IReadOnlyList<string> Fields { get; init; } = [];
    public string Search { get; init; } = "";
    public DateTime Updated { get; init; }
    
    private bool _fav;
    /// <summary>
    /// Also announces Star, which is computed from the same field and would otherwise keep showing
    /// the old glyph.
    /// </summary>
    public bool Fav { get => _fav; set { _fav = value; Changed(nameof(Fav)); Changed(nameof(Star)); } }
    
    // Visibility of the favourite star on the card.
    public Visibility FavVisibility { get; init; } = Visibility.Visible;
    // Visibility of the "Update" badge: shown only where a newer downloaded version is set.
    public Visibility UpdateVisibility { get; init; } = Visibility.Collapsed;
    
    public bool Locked { get; init; } // Whether the item is locked (shows the Pro badge)
    /// <summary>
    /// Computed from an init-only flag, so it needs no change notification.
    /// </summary>
    public Visibility ProVisibility => Locked ? Visibility.Visible : Visibility.Collapsed;
    public string Star => _fav ? "★" : "☆";
    
    public object? Tag { get; init; }
    private void Changed(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    public event PropertyChangedEventHandler? PropertyChanged;
}
