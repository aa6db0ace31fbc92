/*
 * Holds only a user id read from the id key; its setter throws, so the value comes from
 * deserialization.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	[DataContract]
	public class JournalDynamicParamUser
	{
		private const string KeyId = "id";

		[DataMember(Name = KeyId)]
		protected int _id;

		public int Id
		{
			get => _id;
			set => throw new System.InvalidOperationException();
		}
	}
}
