/*
 * Represents one selectable option of a form field: a name and value pair plus a selection flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
namespace Streamline.Presentation.UI.Views.DataTemplates.COFormFields;
public partial class FieldOptionItem : ObservableObject
{

	public string? Name { get; set; }
	public string? Value { get; set; }
	/// <summary>
	/// The toolkit generates change notification, so bound views refresh when IsSelected changes.
	/// </summary>
	[ObservableProperty]
	public partial bool IsSelected { get; set; }
	public System.Windows.Input.ICommand? SelectSelfCommand { get; set; }
}
