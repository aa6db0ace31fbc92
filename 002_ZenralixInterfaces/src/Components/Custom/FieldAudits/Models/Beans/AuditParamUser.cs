/*
 * User reference in an audit, holding only an integer id under "id". The id comes from the
 * constructor or from deserialization; the setter throws InvalidOperationException.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans
{
	[DataContract]
	public class AuditParamUser
	{
		#region Keys

		const string KeyId = "id";

		#endregion

		#region Fields

		[DataMember(Name = KeyId)]
		protected int _id;

		#endregion

		#region Properties

		public int Id
		{
			get { return _id; }
			set { throw new System.InvalidOperationException(); }
		}

		#endregion

		#region Building

		public AuditParamUser(int id)
		{
			_id = id;
		}

		#endregion
	}
}
