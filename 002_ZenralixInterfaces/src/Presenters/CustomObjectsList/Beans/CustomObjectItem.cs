/*
 * Immutable entry for a custom objects list, holding an id, a name and a favorite flag.
 */
namespace Zenralix.Interfaces.Presenters.CustomObjectsList.Beans
{
	public class CustomObjectItem
	{
		#region Accessors

		public int Id { get; }

        public string Name { get; }
        
        public bool IsFavorite { get; }
		
		#endregion
		#region Constructors

		/// <summary>
		/// Callers that omit isFavorite get false.
		/// </summary>
		public CustomObjectItem(int id, string name, bool isFavorite = false)
		{
			Id = id;
			Name = name;
            IsFavorite = isFavorite;
        }
		
		#endregion

	}
}
