/*
 * Tile layout settings nested under the "tile" key of an appearance data entry. The serializer
 * writes the protected fields directly, and the properties only read them.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
	[DataContract]
	public class AppearanceDataTile
	{
		#region Constants

		const string KeyTileMode = "tile_mode";
		const string KeyTileHeight = "tile_height";
		const string KeyRows = "rows";
		const string KeyProps = "props";

		#endregion

		#region Fields

		[DataMember(Name = KeyTileMode)]
		protected string _mode;

		/// <summary>
		/// The JSON key is "tile_height" and the property is Height; if the key is absent, the
		/// value is 0.
		/// </summary>
		[DataMember(Name = KeyTileHeight)]
		protected int _height;

		[DataMember(Name = KeyRows)]
		protected string _rows;

		[DataMember(Name = KeyProps)]
		protected TileProps _props;

		#endregion

		#region Properties

		public string Mode
		{
			get { return _mode; }
		}

		public int Height
		{
			get { return _height; }
		}

		public string Rows
		{
			get { return _rows; }
		}

		public TileProps Props
		{
			get { return _props; }
		}

		#endregion
	}
}
