namespace Zenralix.Interfaces.Components.Globals;

/// <summary>
/// EXIF tags with text values that can be written into a photo; the numbers are the tag ids of
/// the EXIF standard.
/// </summary>
public enum ExifTag
{
	ImageDescription = 0x010E,
	Make = 0x010F,
	Model = 0x0110,
	Software = 0x0131,
	DateTime = 0x0132,
	Artist = 0x013B,
	Copyright = 0x8298,
	DateTimeOriginal = 0x9003,
	UserComment = 0x9286
}
