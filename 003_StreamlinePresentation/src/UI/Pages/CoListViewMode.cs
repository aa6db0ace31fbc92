namespace Streamline.Presentation.UI.Pages
{
	/// <summary>
	/// Displays CO in the list where the columns show
	/// </summary>
	public enum CoListViewMode
	{
		/// <summary>View items in the old grid style</summary>
		List,
		/// <summary>View items as tiles</summary>
		Tiles
	}
}
