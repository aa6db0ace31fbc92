/*
 * Wraps a single field id, which CustomAppearance uses for its start and end fields. The setter
 * throws, so the id can only come from deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
	[DataContract]
	public class AppearanceField
	{
		#region Constants

		const string KeyId = "id";

		#endregion

		#region Fields

		[DataMember(Name = KeyId)]
		protected int _id;

		#endregion

		#region Properties

		public int Id
		{
			get { return _id; }
			set { throw new InvalidOperationException(); }
		}

		#endregion
	}
}
