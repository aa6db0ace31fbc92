/*
 * Immutable row for an autocomplete table: a main string, an optional extra string and an index.
 */
using System;

namespace Zenralix.Interfaces.Presenters.CreateNewEvent.Beans
{
	public class AutoCompleteTableItem
	{
		public string Str { get; }

        public string AdditionalStr { get; }

        public int Index { get; }

		/// <summary>
		/// Leaves both strings null and Index at zero.
		/// </summary>
		public AutoCompleteTableItem()
		{
		}

		public AutoCompleteTableItem(string str)
		{
			Str = str;
		}

		/// <summary>
		/// The id argument is stored as Index.
		/// </summary>
		public AutoCompleteTableItem(string str, string additionalStr, int id)
		{
			Str = str;
            AdditionalStr = additionalStr;
            Index = id;
        }

	}
}
