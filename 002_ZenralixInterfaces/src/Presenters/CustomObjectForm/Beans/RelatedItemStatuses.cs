using System;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm.Beans
{
	/// <summary>
	/// A flags enum where Loading is 0, so HasFlag(Loading) is always true; test for it by equality
	/// instead.
	/// </summary>
	[Flags]
	public enum RelatedItemStatuses : byte
	{
		Loading = 0,
		Updating = 1,

		Synchronized = 1 << 1,
		Offline = 1 << 2,
		Error = 1 << 3,
		NoAccess = 1 << 4,

		/// <summary>
		/// Online, but no local instance view of the related list exists yet. Only another version
		/// of the product has this state.
		/// </summary>
		Received = 1 << 5,

		// Other spellings of the states above used by callers from other versions.

		/// <summary>
		/// Callers set it only while offline.
		/// </summary>
		None = Offline,
		Forbidden = NoAccess,
		/// <summary>
		/// Online, and a local instance view of the related list exists.
		/// </summary>
		Updated = Synchronized
	}
}
