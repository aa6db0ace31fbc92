/*
 * Groupable, change-notifying item with a label, a text count and a settable IsLast flag.
 */
using Streamline.Presentation.UI.ViewModels.Beans;
using System.ComponentModel;

namespace Streamline.Presentation.UI.ViewModels.COForm;

public interface IRelatedItemViewModel : IGroupItem, INotifyPropertyChanged
{
	string Label { get; }

	string Count { get; }

	bool IsLast { get; set; }
}
