/*
 * Request parameter that carries one co_id as a settable long. The key constant is public, so
 * other code can reuse the same key name.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Controllers.ParametersForNetRequests
{
	[DataContract]
	public class SyncField
	{
		#region Keys

		public const string KeyCoId = "co_id";

		#endregion

		#region Fields

		[DataMember(Name = KeyCoId)]
		protected long _coId;

		#endregion

		#region Properties

		public long CoId
		{
			get { return _coId; }
			set { _coId = value; }
		}

		#endregion
	}
}
