/*
 * Delete audit request that adds a settable "date" string to the co_id and ci_id inherited from
 * RequestAuditsBase.
 */
namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers.ParametersForNetRequests
{
	using System.Runtime.Serialization;

	[DataContract]
	public class DeleteAudits : RequestAuditsBase
	{
		#region Constants

		const string KeyDate = "date";

		#endregion

		#region Fields

		[DataMember(Name = KeyDate)]
		string _date;

		#endregion

		#region Properties

		public string Date
		{
			get { return _date; }
			set { _date = value; }
		}

		#endregion
	}
}
