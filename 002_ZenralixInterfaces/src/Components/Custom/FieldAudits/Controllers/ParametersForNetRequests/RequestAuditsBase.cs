/*
 * Shared base for audit requests, carrying co_id and ci_id as settable integers. Derived request
 * types inherit both data members and add their own.
 */
namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers.ParametersForNetRequests
{
	using System.Runtime.Serialization;

	[DataContract]
	public class RequestAuditsBase
	{
		#region Constants

		const string KeyCoId = "co_id";
		const string KeyCiId = "ci_id";

		#endregion

		#region Fields

		[DataMember(Name = KeyCoId)]
		int _coId;

		[DataMember(Name = KeyCiId)]
		int _ciId;

		#endregion

		#region Properties

		public int CoId
		{
			get { return _coId; }
			set { _coId = value; }
		}

		public int CiId
		{
			get { return _ciId; }
			set { _ciId = value; }
		}

		#endregion
	}
}
