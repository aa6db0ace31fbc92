/*
 * Holds one entry of an appearance's data list. A data-contract serializer fills it from the JSON
 * keys named in the constants, and getter-only properties expose the values. CustomAppearance
 * builds a list of these from the "data" array inside its script result, and the nested "tile"
 * object becomes an AppearanceDataTile.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
	[DataContract]
	public class AppearanceData
	{
		#region Constants

		const string KeyType = "type";
		const string KeyFilter = "filter";
		const string KeyModel = "model";
		const string KeyStart = "start";
		const string KeyEnd = "end";
		const string KeyDuration = "duration";
		const string KeyResource = "resource";
		const string KeyTile = "tile";

		#endregion

		#region Fields

		[DataMember(Name = KeyType)]
		protected string _type;

		[DataMember(Name = KeyFilter)]
		protected string _filter;

		[DataMember(Name = KeyModel)]
		protected string _model;

		[DataMember(Name = KeyStart)]
		protected string _start;

		[DataMember(Name = KeyEnd)]
		protected string _end;

		/// <summary>
		/// Read as an integer; if the "duration" key is missing, the value stays at 0.
		/// </summary>
		[DataMember(Name = KeyDuration)]
		protected int _duration;

		[DataMember(Name = KeyResource)]
		protected string _resource;

		/// <summary>
		/// Stays null when the entry has no "tile" object.
		/// </summary>
		[DataMember(Name = KeyTile)]
		protected AppearanceDataTile _tile;

		#endregion

		#region Properties

		public string Type
		{
			get { return _type; }
		}

		public string Filter
		{
			get { return _filter; }
		}

		public string Model
		{
			get { return _model; }
		}

		public string Start
		{
			get { return _start; }
		}

		public string End
		{
			get { return _end; }
		}

		public int Duration
		{
			get { return _duration; }
		}

		public string Resource
		{
			get { return _resource; }
		}

		public AppearanceDataTile Tile
		{
			get { return _tile; }
		}

		#endregion
	}
}
