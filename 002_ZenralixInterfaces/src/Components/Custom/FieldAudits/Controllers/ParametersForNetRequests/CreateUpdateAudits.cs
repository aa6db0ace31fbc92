/*
 * Create-or-update audit request. It adds a settable list of changes, serialized under "changes",
 * to the co_id and ci_id inherited from RequestAuditsBase.
 */
namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers.ParametersForNetRequests
{
	using System.Runtime.Serialization;
	using System.Collections.Generic;

	[DataContract]
	public class CreateUpdateAudits : RequestAuditsBase
	{
		#region Constants

		const string KeyChanges = "changes";

		#endregion

		#region Fields

		[DataMember(Name = KeyChanges)]
		IList<AuditChange> _changes;

		#endregion

		#region Properties

		public IList<AuditChange> Changes
		{
			get { return _changes; }
			set { _changes = value; }
		}

		#endregion
	}
}
