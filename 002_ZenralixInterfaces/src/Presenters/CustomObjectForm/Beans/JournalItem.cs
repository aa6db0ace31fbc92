/*
 * One journal entry: text, date, author name and surname, id, and flags for current user and sync
 * state.
 */
using System;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm.Beans
{
	public class JournalItem
	{
		public string Text { get; set; }

		public DateTime Date { get; set; }

		public string Name { get; set; }

		public string Surname { get; set; }

		public int Id { get; set; }

		public bool IsCurrentUser { get; set; }

		public bool IsSync { get; set; }
	}
}
