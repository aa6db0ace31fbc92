/*
 * One row of the event fields table: a heading, a value, state flags, a Tag int, an item type,
 * options, and ActionOnField, which takes an int and an object.
 */
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters.Beans
{
	public interface IEventSchedulerFETableItem
	{
		string Heading { get; }

		string Value { get; }

		bool IsFieldFilled { get; }

		bool IsFolder { get; }

		bool IsPhotoFilled { get; }

		int Tag { get; }

		bool IsMandatory { get; }
		bool ShowAttachButtons { get; }
		bool IsAttachVideo { get; }

		EventSchedulerFETableItemType ItemType { get; }

		Action<int, object> ActionOnField { get; }

		IList<string> Options { get; }
	}
}
