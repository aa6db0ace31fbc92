namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
	/// <summary>
	/// Kind of an element of a view layout, compared as a number with LayoutCell.Type; Label has
	/// the same value as <see cref="LayoutCellVisibilityType.Label"/> (0xFF).
	/// </summary>
	public enum LayoutElementTypes : byte
	{
		Label = 0xFF
	}
}
