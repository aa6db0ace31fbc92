/*
 * Describes which field supplies an appearance's duration, read from the "duration" object of
 * CustomAppearance. Values arrive only by deserialization into the fields. Every property setter
 * throws InvalidOperationException, so callers can read these values but cannot assign them.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
	[DataContract]
	public class AppearanceDuration
	{
		#region Constants

		const string KeyFieldId = "field_id";
		const string KeyName = "name";
		const string KeyValueAlias = "value_alias";

		#endregion

		#region Fields

		/// <summary>
		/// Exposed as Id, although the JSON key is "field_id".
		/// </summary>
		[DataMember(Name = KeyFieldId)]
		protected int _fieldId;

		[DataMember(Name = KeyName)]
		protected string _name;

		[DataMember(Name = KeyValueAlias)]
		protected string _valueAlias;

		#endregion

		#region Properties

		public int Id
		{
			get { return _fieldId; }
			set { throw new InvalidOperationException(); }
		}

		public string Name
		{
			get { return _name; }
			set { throw new InvalidOperationException(); }
		}

		public string ValueAlias
		{
			get { return _valueAlias; }
			set { throw new InvalidOperationException(); }
		}

		#endregion
	}
}
