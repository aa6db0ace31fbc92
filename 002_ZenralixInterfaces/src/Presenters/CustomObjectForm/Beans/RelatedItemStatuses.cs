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
		NoAccess = 1 << 4
	}
}
