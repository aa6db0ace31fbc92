/*
 * One change from an old value to a new value with its date, all kept as strings under the keys
 * old_value, new_value and date. Values are set through the three-argument constructor or by
 * deserialization. The property setters throw InvalidOperationException.
 */
namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers.ParametersForNetRequests
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class AuditChangeRecord
	{
		#region Constants

		const string KeyOldValue = "old_value";
		const string KeyNewValue = "new_value";
		const string KeyDate = "date";

		#endregion

		#region Fields

		[DataMember(Name = KeyOldValue)]
		string _oldValue;

		[DataMember(Name = KeyNewValue)]
		string _newValue;

		/// <summary>
		/// Stored as text exactly as supplied; this class does no date parsing or formatting.
		/// </summary>
		[DataMember(Name = KeyDate)]
		string _date;

		#endregion

		#region Properties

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

		public string Date
		{
			get { return _date; }
			set { throw new InvalidOperationException(); }
		}

		#endregion

		#region Building

		/// <summary>
		/// Leaves all three values null.
		/// </summary>
		public AuditChangeRecord() { }

		public AuditChangeRecord(string oldValue, string newValue, string date)
		{
			_oldValue = oldValue;
			_newValue = newValue;
			_date = date;
		}

		#endregion
	}
}
