using System.Windows.Input;

namespace Streamline.Presentation.UI.ViewModels.Beans
{
	/// <summary>
	/// Beanie interface for items that can be grouped
	/// </summary>
	public interface IGroupItem
	{
		/// <summary>
		/// The unique id that identifies which collection the item belongs to
		/// </summary>
		string GroupId { get; set; }

		/// <summary>
		/// Command run when the item is tapped.
		/// </summary>
		ICommand ItemTapCommand { get; set; }
	}
}
