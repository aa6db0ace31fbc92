/*
 * Pairs an id with a count read from the id and count keys; both properties are read-only since
 * their setters throw, so the serializer fills the fields.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	[DataContract]
	public class CustomRelatedDynamicCount 
	{
		private const string KeyId = "id";
		private const string KeyCount = "count";
		
		[DataMember(Name = KeyId)]
		protected int _id;

		[DataMember(Name = KeyCount)]
		protected int _count;

		public int Id
		{
			get => _id;
            set => throw new System.InvalidOperationException();
        }

		public int Count 
		{ 
			get => _count;
            set => throw new System.InvalidOperationException();
        }
	}
}
