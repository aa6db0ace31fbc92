/*
 * Point and Line equal DrawPoint and DrawLine, so a switch cannot list both.
 */
namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans
{
	public enum HoverToolType : byte
	{
		Error,
		DrawPoint,
		DrawLine,
		DrawTrack,

		// Older spellings.
		Point = DrawPoint,
		Line = DrawLine
	}
}
