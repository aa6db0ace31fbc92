using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.ViewModels.COForm;

/// <summary>
/// A tab of the form: its title in the tab bar (drawn as selected or not) and its sections, each a
/// group of field rows. The related lists of the record are a section of the first tab.
/// </summary>
public partial class COFormTabViewModel : ObservableObject
{
    private static readonly Color SelectedBackground = Color.FromArgb("#EFEFEF");
    private static readonly Color SelectedText = Color.FromArgb("#4C70A9");

    public COFormTabViewModel(string alias, string title, Action<COFormTabViewModel> select)
    {
        Alias = alias;
        Title = title;
        SelectCommand = new RelayCommand(() => select(this));
    }

    public string Alias { get; }

    public string Title { get; }

    public ICommand SelectCommand { get; }

    public GroupedList<COFormSectionViewModel> Sections { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TabBackgroundColor), nameof(TabTextColor))]
    private bool _isSelected;

    public Color TabBackgroundColor => IsSelected ? SelectedBackground : Colors.Transparent;

    public Color TabTextColor => IsSelected ? SelectedText : Colors.White;

    /// <summary>
    /// Takes the tab's sections as the form now has them: sections by the same id keep their place
    /// and get the new rows. Every section gets the list's tap handlers again, new rows included.
    /// </summary>
    public void SetSections(IList<COFormSectionViewModel> sections)
    {
        Sections.UpdateGroups(sections);
        foreach (var section in Sections)
            Sections.AttachHandlers(section);
    }
}
