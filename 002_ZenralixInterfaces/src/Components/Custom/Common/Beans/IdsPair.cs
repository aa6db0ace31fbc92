/*
 * Immutable pair of integer ids, CoId and CiId, fixed by the constructor.
 */
namespace Zenralix.Interfaces.Components.Custom.Common.Beans
{
	public class IdsPair
	{
		#region Building

		public IdsPair(int coId, int ciId)
		{
			CoId = coId;
			CiId = ciId;
		}

		#endregion

		#region Properties

		public int CoId { get; }

		public int CiId { get; }

		#endregion
	}
}
