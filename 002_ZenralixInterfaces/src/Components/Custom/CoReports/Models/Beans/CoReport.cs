/*
 * Report record that the data-contract serializer reads into protected fields. Every property
 * setter throws InvalidOperationException, so outside code can only read an instance.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans
{
	[DataContract]
	public class CoReport
	{
		#region Constants

		const string KeyHash = "hash";
		const string KeyType = "type";
		const string KeyName = "name";
		const string KeyAlias = "alias";
		const string KeyData = "data";
		const string KeyFilter = "filter";

		#endregion

		#region Fields

		[DataMember(Name = KeyHash)]
		protected string _hash;

		/// <summary>
		/// Mapped directly onto the CoReportType enum, with no string conversion step.
		/// </summary>
		[DataMember(Name = KeyType)]
		protected CoReportType _type;

		[DataMember(Name = KeyName)]
		protected string _name;

		[DataMember(Name = KeyAlias)]
		protected string _alias;

		[DataMember(Name = KeyData)]
		protected string _data;

		[DataMember(Name = KeyFilter)]
		protected string _filter;

		/// <summary>
		/// Not a data member, so deserialization leaves it at 0. Only code in this class or a
		/// subclass can set it, because the Time setter throws.
		/// </summary>
		protected long _time;

		#endregion

		#region Properties

		public string Hash
		{
			get { return _hash; }
			set { throw new InvalidOperationException(); }
		}

		public CoReportType Type
		{
			get { return _type; }
			set { throw new InvalidOperationException(); }
		}

		public string Name
		{
			get { return _name; }
			set { throw new InvalidOperationException(); }
		}

		public string Alias
		{
			get { return _alias; }
			set { throw new InvalidOperationException(); }
		}

		public string Data
		{
			get { return _data; }
			set { throw new InvalidOperationException(); }
		}

		public string Filter
		{
			get { return _filter; }
			set { throw new InvalidOperationException(); }
		}

		public long Time
		{
			get { return _time; }
			set { throw new InvalidOperationException(); }
		}

		#endregion
	}
}
