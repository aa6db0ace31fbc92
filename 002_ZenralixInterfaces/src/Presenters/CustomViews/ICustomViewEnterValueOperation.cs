/*
 * Handles entering a value into a field of a custom view row. Each Show dialog callback is
 * assigned by the view and receives a delegate to pass the result to. That delegate comes first
 * and takes a string for date-time and journal, an OptionItem or a list of them for options, and
 * an int for reference grids. For the RTL dialog it comes last and takes a list of ids plus an
 * int. FieldValueChangeEvent carries an IntEventArgs.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Zenralix.Interfaces.Presenters.CustomViews
{
	public interface ICustomViewEnterValueOperation
	{
		event EventHandler<IntEventArgs> FieldValueChangeEvent;

		Action<string> ShowWarning { get; set; }
		Action<string> ShowSpinner { get; set; }
		Action<Action<string>, string, string, bool> ShowDateTimePickerDialog { get; set; }
		Action<Action<OptionItem>, string, IList<OptionItem>, string> ShowOptionsDialog { get; set; }

		Action<Action<IList<OptionItem>>, string, IList<OptionItem>, IList<OptionItem>> 
			ShowMultiselectOptionsDialog { get; set; }
		Action<Action<int>, int, int, int> ShowReferenceGridViewDialog { get; set; }
		Action<FormParams, RelatedItemParams, bool, IList<int>, Action<IList<int>, int>> ShowRtlDialog { get; set; }
		Action<Action<string>, string, string, IList<JournalItem>> ShowJournalDialog { get; set; }

		void OnFieldTap(GridViewRow viewSection, int fieldId, string value);
		bool ValidateFieldValue(int coId, int fieldId, string value);
	}
}
