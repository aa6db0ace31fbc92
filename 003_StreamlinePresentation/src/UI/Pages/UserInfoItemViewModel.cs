using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenralix.Interfaces.Presenters.UserInfo.Beans;

namespace Streamline.Presentation.UI.Pages;

/// <summary>
/// One header and value row of the user info page, updated in place through Apply.
/// </summary>
public class UserInfoItemViewModel : INotifyPropertyChanged
{
    private string _header;
    private string _value;

    public UserInfoItemViewModel(UserInfoItem item, bool hasDivider)
    {
        _header = item.Header;
        _value = item.Value;
        HasDivider = hasDivider;
    }

    public string Header
    {
        get => _header;
        private set
        {
            if (_header == value) return;
            _header = value;
            OnPropertyChanged();
        }
    }

    public string Value
    {
        get => _value;
        private set
        {
            if (_value == value) return;
            _value = value;
            OnPropertyChanged();
        }
    }

    public bool HasDivider { get; }

    /// <summary>
    /// Only changed texts raise an event, so applying the same row again is silent.
    /// </summary>
    public void Apply(UserInfoItem item)
    {
        Header = item.Header;
        Value = item.Value;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
