/*
 * Holds the display state of one "more" menu entry, built from a MoreMenuItemInfo and exposed as
 * bindable properties. The constructor fills the fields without raising events. Later, a caller
 * can check an existing instance with CanReuse and refresh it in place with Apply. Apply's private
 * setters raise PropertyChanged only for values that actually change. IconRotation is the only
 * property with a public setter, and it ignores changes smaller than 0.1.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenralix.Interfaces.Presenters.MoreMenu.Beans;
using Color = Microsoft.Maui.Graphics.Color;

namespace Streamline.Presentation.UI.Pages;

public class MoreMenuItemViewModel : INotifyPropertyChanged
{
    private double _iconRotation;
    private string _heading;
    private string _subheading;
    private bool _hasSubheading;
    private string _badge;
    private bool _hasBadge;
    private bool _hasDivider;
    private string _iconName;
    private Color _iconBackgroundColor;
    private bool _shouldSpinIcon;

    /// <summary>
    /// Route is set by both the constructor and Apply, but it raises no change notification.
    /// </summary>
    public string Route { get; private set; }

    /// <summary>
    /// Fields are assigned directly, so no PropertyChanged fires during construction. A null Badge
    /// becomes an empty string. A whitespace-only Badge such as "  " is kept as text but gives
    /// HasBadge false.
    /// </summary>
    public MoreMenuItemViewModel(MoreMenuItemInfo item, bool hasDivider)
    {
        _heading = item.Heading;
        _subheading = item.Subheading;
        _hasSubheading = !string.IsNullOrWhiteSpace(item.Subheading);
        _badge = item.Badge ?? string.Empty;
        _hasBadge = !string.IsNullOrWhiteSpace(item.Badge);
        _hasDivider = hasDivider;
        _iconName = item.IconName;
        // item.IconBackgroundColorHex is parsed into a Color here, and again in CanReuse and
        // Apply.
        _iconBackgroundColor = Color.FromArgb(item.IconBackgroundColorHex);
        _shouldSpinIcon = item.ShouldSpinIcon;
        Route = item.Route;
    }

    public string Heading
    {
        get => _heading;
        private set
        {
            if (_heading == value) return;
            _heading = value;
            OnPropertyChanged();
        }
    }

    public string Subheading
    {
        get => _subheading;
        private set
        {
            if (_subheading == value) return;
            _subheading = value;
            OnPropertyChanged();
        }
    }

    public bool HasSubheading
    {
        get => _hasSubheading;
        private set
        {
            if (_hasSubheading == value) return;
            _hasSubheading = value;
            OnPropertyChanged();
        }
    }

    public string Badge
    {
        get => _badge;
        private set
        {
            if (_badge == value) return;
            _badge = value;
            OnPropertyChanged();
        }
    }

    public bool HasBadge
    {
        get => _hasBadge;
        private set
        {
            if (_hasBadge == value) return;
            _hasBadge = value;
            OnPropertyChanged();
        }
    }

    public bool HasDivider
    {
        get => _hasDivider;
        private set
        {
            if (_hasDivider == value) return;
            _hasDivider = value;
            OnPropertyChanged();
        }
    }

    public string IconName
    {
        get => _iconName;
        private set
        {
            if (_iconName == value) return;
            _iconName = value;
            OnPropertyChanged();
        }
    }

    public Color IconBackgroundColor
    {
        get => _iconBackgroundColor;
        private set
        {
            if (_iconBackgroundColor == value) return;
            _iconBackgroundColor = value;
            OnPropertyChanged();
        }
    }

    public bool ShouldSpinIcon
    {
        get => _shouldSpinIcon;
        private set
        {
            if (_shouldSpinIcon == value) return;
            _shouldSpinIcon = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Only heading, icon name and icon color decide reuse. Subheading, badge, divider, spin flag
    /// and route may differ, because Apply overwrites them.
    /// </summary>
    public bool CanReuse(MoreMenuItemInfo item) =>
        Heading == item.Heading &&
        IconName == item.IconName &&
        Equals(IconBackgroundColor, Color.FromArgb(item.IconBackgroundColorHex));

    /// <summary>
    /// Each assignment goes through a private setter, so bindings are notified only for properties
    /// whose value differs. HasSubheading and HasBadge are recomputed the same way as in the
    /// constructor.
    /// </summary>
    public void Apply(MoreMenuItemInfo item, bool hasDivider)
    {
        Heading = item.Heading;
        Subheading = item.Subheading;
        HasSubheading = !string.IsNullOrWhiteSpace(item.Subheading);
        Badge = item.Badge ?? string.Empty;
        HasBadge = !string.IsNullOrWhiteSpace(item.Badge);
        HasDivider = hasDivider;
        IconName = item.IconName;
        IconBackgroundColor = Color.FromArgb(item.IconBackgroundColorHex);
        ShouldSpinIcon = item.ShouldSpinIcon;
        Route = item.Route;
    }

    public double IconRotation
    {
        get => _iconRotation;
        set
        {
            // Changes under 0.1 are dropped without notification: from 10.0, setting 10.05 keeps
            // 10.0, while setting 10.5 is stored and raised.
            if (Math.Abs(_iconRotation - value) < 0.1) return;
            _iconRotation = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so each setter reports itself without
    /// passing a string.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
