/*
 * A reference to another record made of an id, a name and a dynamic parameter list, filled either
 * by the serializer or through the constructor. Its properties are read-only because their setters
 * throw.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	[DataContract]
	public class CustomReferenceInstance
	{
		private const string KeyId = "id";
		private const string KeyName = "name";
		private const string KeyDynamicParams = "dynamic";
		
		[DataMember(Name = KeyId)]
		protected int _id;

		[DataMember(Name = KeyName)]
		protected string _name;
		
		[DataMember(Name = KeyDynamicParams)]
		protected IList<CustomDynamicParam> _dynamicParams;

        public int Id
        {
            get => _id;
            set => throw new System.InvalidOperationException();
        }

        public string Name
        {
            get => _name;
            set => throw new System.InvalidOperationException();
        }

        public IList<CustomDynamicParam> DynamicParams
        {
            get => _dynamicParams;
            set => throw new System.InvalidOperationException();
        }

		public CustomReferenceInstance(int id, IList<CustomDynamicParam> dynamicParams, string name)
		{
			_id = id;
			_dynamicParams = dynamicParams;
			_name = name;
        }

        /// <summary>
        /// Equality looks at the id alone, so two references with id 7 are equal even when their
        /// names or parameter lists differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CustomReferenceInstance ci && ci.Id == _id;
        }
	}
}
