/*
 * Settings for the resource query of a CustomAppearance. They are read from the "resources" object
 * inside its script result, not from a top-level key. The serializer writes the fields, and
 * getter-only properties read them.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
	[DataContract]
	public class AppearanceResources
	{
		#region Constants

		const string KeyModel = "model";
		const string KeyFilter = "filter";
		const string KeyLimit = "limit";
		const string KeyTitle = "title";

		#endregion

		#region Fields

		[DataMember(Name = KeyModel)]
		protected string _model;

		[DataMember(Name = KeyFilter)]
		protected string _filter;

		/// <summary>
		/// If the "limit" key is missing, the value stays at 0.
		/// </summary>
		[DataMember(Name = KeyLimit)]
		protected int _limit;

		[DataMember(Name = KeyTitle)]
		protected string _title;

		#endregion

		#region Properties

		public string Model
		{
			get { return _model; }
		}

		public string Filter
		{
			get { return _filter; }
		}

		public int Limit
		{
			get { return _limit; }
		}

		public string Title
		{
			get { return _title; }
		}

		#endregion
	}
}
