/*
 * Request payload entry that groups audit change records under one field id. Values enter through
 * the two-argument constructor or by deserialization, and the property setters throw. The
 * parameterless constructor leaves the id at 0 and the record list null.
 */
namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers.ParametersForNetRequests
{
	using System;
	using System.Runtime.Serialization;
	using System.Collections.Generic;

	[DataContract]
	public class AuditChange
	{
		#region Constants

		const string KeyFieldId = "field_id";
		const string KeyRecords = "records";

		#endregion

		#region Fields

		[DataMember(Name = KeyFieldId)]
		int _fieldId;

		[DataMember(Name = KeyRecords)]
		IList<AuditChangeRecord> _records;

		#endregion

		#region Properties

		public int FieldId
		{
			get { return _fieldId; }
			set { throw new InvalidOperationException(); }
		}

		public IList<AuditChangeRecord> Records
		{
			get { return _records; }
			set { throw new InvalidOperationException(); }
		}

		#endregion

		#region Building

		public AuditChange() { }

		/// <summary>
		/// The given list is stored by reference, not copied.
		/// </summary>
		public AuditChange(int fieldId, List<AuditChangeRecord> records)
		{
			_fieldId = fieldId;
			_records = records;
		}

		#endregion
	}
}
