/*
 * Audit entry for a field change: ids, status, type, old and new values, the user and a date. The
 * serializer fills the protected fields, and every setter throws. The date travels as a string; it
 * is converted to DateTime after deserialization and back to a string before serialization, using
 * the project's date extensions.
 */
namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans
{
	using System;
	using Zenralix.Interfaces.Components.Globals.Extensions;
	using System.Runtime.Serialization;
	using Newtonsoft.Json.Linq;
	using Zenralix.Interfaces.Components.Globals;

	[DataContract]
	public class CustomFieldAudit
	{
		#region Constants

		const string KeyNewValue = "new_value";
		const string KeyOldValue = "old_value";
		const string KeyDate = "date";
		const string KeyUser = "user";

		const string KeyId = "id";
		const string KeyCoId = "co_id";
		const string KeyCiId = "ci_id";
		const string KeyFieldId = "field_id";
		const string KeyStatus = "status";
		const string KeyType = "type";

		#endregion

		#region Fields

		[DataMember(Name = KeyId)]
		protected int _id;

		[DataMember(Name = KeyCoId)]
		protected int _coId;

		[DataMember(Name = KeyCiId)]
		protected int _ciId;

		[DataMember(Name = KeyFieldId)]
		protected int _fieldId;

		/// <summary>
		/// Status and type map directly onto the AuditStatuses and AuditTypes enums, with no string
		/// conversion step.
		/// </summary>
		[DataMember(Name = KeyStatus)]
		protected AuditStatuses _status;

		[DataMember(Name = KeyType)]
		protected AuditTypes _type;

		[DataMember(Name = KeyOldValue)]
		protected string _oldValue;

		[DataMember(Name = KeyNewValue)]
		protected string _newValue;

		/// <summary>
		/// Only this string is a data member. _date is derived from it, and Date returns _date.
		/// </summary>
		[DataMember(Name = KeyDate)]
		string _dateStr;
		protected DateTime _date;

		[DataMember(Name = KeyUser)]
		protected AuditParamUser _user;

		#endregion

		#region Properties

		public int Id
		{
			get { return _id; }
			set { throw new InvalidOperationException(); }
		}

		public int CoId
		{
			get { return _coId; }
			set { throw new InvalidOperationException(); }
		}

		public int CiId
		{
			get { return _ciId; }
			set { throw new InvalidOperationException(); }
		}

		public int FieldId
		{
			get { return _fieldId; }
			set { throw new InvalidOperationException(); }
		}

		public AuditStatuses Status
		{
			get { return _status; }
			set { throw new InvalidOperationException(); }
		}

		/// <summary>
		/// Named AuditType here, though its JSON key is "type".
		/// </summary>
		public AuditTypes AuditType
		{
			get { return _type; }
			set { throw new InvalidOperationException(); }
		}

		public string OldValue
		{
			get { return _oldValue; }
			set { throw new InvalidOperationException(); }
		}

		public string NewValue
		{
			get { return _newValue; }
			set { throw new InvalidOperationException(); }
		}

		public DateTime Date
		{
			get { return _date; }
			set { throw new InvalidOperationException(); }
		}

		public AuditParamUser User
		{
			get { return _user; }
			set { throw new InvalidOperationException(); }
		}

		#endregion

		#region Handling

		/// <summary>
		/// When the "date" key is missing, the string stays null and Date falls back to
		/// DateTime.Now, which is the local time at which deserialization ran.
		/// </summary>
		[OnDeserialized]
		void OnDeserializing(StreamingContext context)
		{
			if (_dateStr != null && _dateStr != null)
				_date = Convert.ToString(_dateStr).ToDateTime();
			else
				_date = DateTime.Now;
		}

		[OnSerializing]
		void OnSerializing(StreamingContext context)
		{
			// Replaces the date string that was read with the current _date, formatted by
			// ToZenralixFormatString.
			_dateStr = _date.ToZenralixFormatString();
		}

		#endregion
	}
}
